/*
 * Extracts every entry of a zip file into a destination folder using ZipStorer, and does nothing
 * when the zip file is absent. For JsonProto sessions each entry is flattened to its bare file
 * name. For other protocols the entry's relative path is kept, and IsInsideDestPath must confirm
 * that the resolved path lies under destPath before extraction. A failure on any entry stops the
 * loop, is rethrown with the entry name, and is then wrapped in SyncCommandException.
 */
using System;
using System.IO;
using System.IO.Compression;
using LorleTec.Core.Archive;

namespace LorleTec.Sync.Common.Commands
{
    public class UnCompressFileCommand : SyncCommandBase
    {
        #region Properties

        protected string zipFileName;

        protected string destPath;

        #endregion

        public UnCompressFileCommand(SyncSessionBase session, string transactionId, string zipFileName, string destPath) :
            base(session, transactionId)
        {
            this.zipFileName = zipFileName;
            this.destPath = destPath;
        }

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                // A missing zip file still returns true, so a caller that needs to detect absence
                // has to check for the file itself.
                if (File.Exists(zipFileName))
                {
                    using (var zip = ZipStorer.Open(zipFileName, FileAccess.Read))
                    {
                        var zipDirEntries = zip.ReadCentralDir();

                        foreach (var zipDirEntry in zipDirEntries)
                        {
                            try
                            {
                                string zipPathFile;

                                if (session.Proto == ClientDeviceProto.JsonProto)
                                {
                                    // Path.GetFileName drops any folders stored in the entry name,
                                    // so every entry lands directly in destPath.
                                    zipPathFile = Path.Combine(destPath, Path.GetFileName(zipDirEntry.FilenameInZip));
                                }
                                else
                                {
                                    zipPathFile = Path.Combine(destPath, zipDirEntry.FilenameInZip);

                                    if (!IsInsideDestPath(zipPathFile))
                                    {
                                        throw new IOException($"percorso non valido: {zipDirEntry.FilenameInZip}");
                                    }
                                }

                                zip.ExtractFile(zipDirEntry, zipPathFile);
                            }
                            catch (Exception ex)
                            {
                                // Adding the entry name makes the final SyncCommandException
                                // message say which entry failed.
                                throw new Exception($"decompressione elemento {zipDirEntry.FilenameInZip} eccezione: {ex.Message}", ex);
                            }

                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException($"UnCompressFileCommand: {ex.Message}", ex);
            }
        }

        private bool IsInsideDestPath(string path)
        {
            // GetFullPath resolves ".." segments on both sides before comparing, and an empty
            // destPath means the current directory. Example: destPath C:\in with entry ..\x.txt
            // resolves to C:\x.txt, which does not start with C:\in\, so the check fails.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(destPath) ? "." : destPath);

            // The trailing separator keeps a sibling folder such as C:\inbox from matching the
            // prefix C:\in.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // The comparison is ordinal and case-sensitive, so a path that differs from destPath
            // only in letter case counts as outside.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        #endregion
    }
}
