/*
 * Packs every "{table}.*.data" file of one table from the transaction's outgoing temp folder into
 * a single "{table}.archive" file in that same folder. It lists the matching files and turns their
 * paths into folder-relative names. It then hands them to ArchiveFilesCommand and returns its
 * result, wrapping any exception in SyncCommandException.
 */
using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
   /// <summary>
   /// Comando di compressione dati tabella
   /// </summary>
   public class ArchiveDataCommand : SyncCommandBase
   {
      public ArchiveDataCommand(SyncSessionBase session, string transactionId, TableFile tableFile) : base(session, transactionId, tableFile)
      {
      }

      protected override bool ExecuteCommand()
      {
         try
         {
            string sourcePath = Path.Combine(session.SessionTmpPathOut, transactionId);
            string archiveFileName = Path.Combine(sourcePath, String.Format("{0}.archive", tableFile.Name));
            string[] sourceFilesName = Directory.GetFiles(sourcePath, tableFile.Name + ".*.data");
            for (int i = 0; i < sourceFilesName.Length; i++)
            {
               // GetFiles returns paths prefixed with sourcePath, so cutting its length plus one
               // separator leaves the bare name, e.g. "tmp\T1\orders.sel.data" becomes
               // "orders.sel.data", which is also the entry name inside the archive.
               sourceFilesName[i] = sourceFilesName[i].Substring(sourcePath.Length + 1);
            }

            ArchiveFilesCommand cc = new ArchiveFilesCommand(archiveFileName, sourcePath, sourceFilesName);

            return cc.Execute();
         }
         catch (Exception e)
         {
            throw new SyncCommandException(e.Message, e);
         }
      }
   }
}
