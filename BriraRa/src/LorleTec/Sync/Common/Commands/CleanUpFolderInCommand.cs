/*
 * Recursively deletes the session folder and then the incoming temp folder of one transaction,
 * skipping any folder that does not exist, and returns true. Both deletions run inside one try, so
 * a failure on the first leaves the second folder in place and surfaces as SyncCommandException.
 */
using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
   /// <summary>
   /// Comando di pulizia della cartella ricevi
   /// </summary>
   public class CleanUpFolderInCommand : SyncCommandBase
   {
      public CleanUpFolderInCommand(SyncSessionBase session, string transactionId) : base(session, transactionId)
      {

      }

      protected override bool ExecuteCommand()
      {
         try
         {
            string sourcePath = session.SessionPath;
            string sourceTmpPath = Path.Combine(session.SessionTmpPathIn, transactionId);

            if (Directory.Exists(sourcePath))
            {
               Directory.Delete(sourcePath, true);
            }

            if (Directory.Exists(sourceTmpPath))
            {
               Directory.Delete(sourceTmpPath, true);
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
