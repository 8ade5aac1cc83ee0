/*
 * Removes one table's files from the transaction's incoming temp folder: one
 * "{table}.{select}.data" file for each DataSelect in the table's DataHolder, then the
 * "{table}.archive" file. These are the same name patterns that ArchiveDataCommand packs on the
 * outgoing side. Missing files are skipped, so the command can run more than once, and other files
 * in the folder are left alone.
 */
using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
   /// <summary>
   /// Comando di pulizia dei dati decompressi
   /// </summary>
   public class CleanUpTmpInDataCommand : SyncCommandBase
   {
      public CleanUpTmpInDataCommand(SyncSessionBase session, string transactionId, TableFile tableFile) : base(session, transactionId, tableFile)
      {
      }

      protected override bool ExecuteCommand()
      {

         try
         {
            string sourceTmpPath = Path.Combine(session.SessionTmpPathIn, transactionId);

            //file di tipo .data
            foreach (DataSelect ds in tableFile.DataHolder.DataSelects.Values)
            {
               string dataFileName = Path.Combine(sourceTmpPath, String.Format("{0}.{1}.data", tableFile.Name, ds.Name));
               if (File.Exists(dataFileName))
               {
                  File.Delete(dataFileName);
               }
            }

            //file .archive
            string archiveFileName = Path.Combine(sourceTmpPath, String.Format("{0}.archive", tableFile.Name));
            if (File.Exists(archiveFileName))
            {
               File.Delete(archiveFileName);
            }

            return true;
         }
         catch (Exception e)
         {
            throw new SyncCommandException(e.Message, e);
         }
      }
   }
}
