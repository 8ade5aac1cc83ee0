/*
 * Prepares received data for loading by chaining three commands on the incoming session folder. It
 * checks the hashed segment names, joins the segments into "{transactionId}.compress", and
 * uncompresses that file into the transaction's incoming temp folder.
 */
using System;
using System.IO;
using LorleTec.Core.Utils;

namespace LorleTec.Sync.Common.Commands
{
    public class PrepareArchiveCommand : SyncCommandBase
    {
        public PrepareArchiveCommand(SyncSessionBase session, string transactionId)
            : base(session, transactionId)
        {
            // empty
        }

        protected override bool ExecuteCommand()
        {
            try
            {
                string sourcePath = session.SessionPathIn;
                string tmpPath = Path.Combine(session.SessionTmpPathIn, transactionId);
                string compressFileName = Path.Combine(sourcePath, transactionId + ".compress");

                // The pattern "*_*.compress_??" matches the "name_hash.compress_NN" files that
                // HashFilesCommand produces on the sending side.
                var compositor = new CheckHashFilesCommand(sourcePath, "*_*.compress_??");
                compositor.SetNext(new JoinFileCommand(session, transactionId, compressFileName))
                    .SetNext(new UnCompressFileCommand(session, transactionId, compressFileName, tmpPath));
                // Running the first command starts the chain that the SetNext calls above built.
                return compositor.Execute();
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }
    }
}
