/*
 * Runs UnCompressFileCommand on every file in sourcePath that matches the search pattern in
 * filter, extracting all of them into the same destPath. Results are combined with AND, so the
 * command returns false if any extraction returns false, and true when no file matches.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace LorleTec.Sync.Common.Commands
{
    public class UnCompressFilesCommand : SyncCommandBase
    {
        #region Properties

        protected string sourcePath;

        protected string destPath;

        protected string filter;

        #endregion

        public UnCompressFilesCommand(SyncSessionBase session, string transactionId, string sourcePath, string destPath, string filter) :
            base(session, transactionId)
        {
            this.sourcePath = sourcePath;
            this.destPath = destPath;
            this.filter = filter;
        }

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                bool result = true;

                foreach (var file in Directory.GetFiles(sourcePath, filter))
                {
                    var cmd = new UnCompressFileCommand(session, transactionId, file, destPath);
                    // &= does not short-circuit, so the remaining files are still extracted after
                    // one returns false. An exception from any file stops the loop.
                    result &= cmd.Execute();
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        #endregion
    }
}
