/*
 * Deletes the incoming temp folder of one transaction, the subfolder of SessionTmpPathIn named
 * after transactionId, with all its contents. A missing folder is not an error and still returns
 * true; failures from Directory.Delete come back as SyncCommandException.
 */
using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
   /// <summary>
   /// Comando di pulizia della cartella tmp riveci
   /// </summary>
   public class CleanUpTmpInCommand : SyncCommandBase
   {
      public CleanUpTmpInCommand(SyncSessionBase session, string transactionId) : base(session, transactionId)
      {

      }

      protected override bool ExecuteCommand()
      {
         try
         {
            string sourceTmpPath = Path.Combine(session.SessionTmpPathIn, transactionId);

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
