/*
 * Packs the transaction's "*.archive" files for sending. It compresses them into
 * "{transactionId}.compress" in the outgoing temp folder, splits that file, and renames each piece
 * with its hash. When the chain succeeds, the hashed pieces are moved to the outgoing session
 * folder.
 */
using System;
using System.Linq;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
    public class PublishArchiveCommand : SyncCommandBase
    {
        public PublishArchiveCommand(SyncSessionBase session, string transactionId)
            : base(session, transactionId)
        {
        }

        protected override bool ExecuteCommand()
        {
            try
            {
                string destPath = session.SessionPathOut;
                string tmpPath = Path.Combine(session.SessionTmpPathOut, transactionId);

                // Only bare file names are passed on, since the compress command is also given
                // tmpPath as its base folder.
                var files = Directory.GetFiles(tmpPath, "*.archive").Select(f =>
                {
                    f = Path.GetFileName(f);
                    return f;
                }).ToArray();

                string compresFile = Path.Combine(tmpPath, transactionId + ".compress");

                CompressFilesCommand cfc = new CompressFilesCommand(compresFile, tmpPath, files);
                cfc.SetNext(new SplitFileCommand(session, transactionId, compresFile))
                    .SetNext(new HashFilesCommand(tmpPath, transactionId + ".compress_??"));
                var result = cfc.Execute();

                if (result)
                {
                    // Move data to OUT directory
                    var splitFiles = Directory.GetFiles(tmpPath, transactionId + "_*.compress_??");
                    foreach (var sourceFile in splitFiles)
                    {
                        string tmpFileName = Path.GetFileName(sourceFile);
                        File.Move(sourceFile, Path.Combine(destPath, tmpFileName));
                    }
                }

                // When the chain returns false nothing is moved, and that result is returned.
                return result;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }
    }
}
