/*
 * Extracts the current transaction's archive for one table file into the transaction's incoming
 * temporary folder, delegating the unzip to UnCompressFileCommand. The archive is looked for at
 * SessionTmpPathIn/transactionId/<table name>.archive.
 */
using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
    public class UnArchiveDataCommand : SyncCommandBase
    {
        public UnArchiveDataCommand(SyncSessionBase session, string transactionId, TableFile tableFile) :
            base(session, transactionId, tableFile)
        {
        }

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                string transactionPath = Path.Combine(session.SessionTmpPathIn, transactionId);
                string archiveFile = Path.Combine(transactionPath, $"{tableFile.Name}.archive");

                if (File.Exists(archiveFile))
                {
                    // Entries are extracted into the same transaction folder that holds the
                    // archive.
                    var cmd = new UnCompressFileCommand(session, transactionId, archiveFile, transactionPath);
                    return cmd.Execute();
                }

                // A missing archive is not an error: the command extracts nothing and returns
                // false.
                return false;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        #endregion
    }
}
