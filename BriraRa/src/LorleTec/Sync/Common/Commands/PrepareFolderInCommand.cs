/*
 * Makes sure the incoming session folder and this transaction's incoming temp folder exist before
 * any received data is handled.
 */
using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
    public class PrepareFolderInCommand : SyncCommandBase
    {
        public PrepareFolderInCommand(SyncSessionBase session, string transactionId)
            : base(session, transactionId)
        {
        }

        protected override bool ExecuteCommand()
        {
            try
            {
                string sourcePath = session.SessionPathIn;
                string tmpPath = Path.Combine(session.SessionTmpPathIn, transactionId);

                // Directory.CreateDirectory also creates any missing parent folders.
                if (Directory.Exists(sourcePath) == false) Directory.CreateDirectory(sourcePath);
                if (Directory.Exists(tmpPath) == false) Directory.CreateDirectory(tmpPath);

                return true;
            }
            catch (Exception ex)
            {
                // Failures are wrapped in SyncCommandException with the original message.
                throw new SyncCommandException(ex.Message, ex);
            }
        }
    }
}
