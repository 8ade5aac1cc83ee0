/*
 * Rebuilds one archive file from its parts. For session protocols 0 and 1 there is only a single
 * part, "_00", which is renamed to the target name. For later protocols every
 * "segment_*.compress_??" file in the target's folder is appended to the target in extension
 * order, and each part is deleted once it has been copied.
 */
using System;
using System.IO;
using System.Linq;

namespace LorleTec.Sync.Common.Commands
{
    public class JoinFileCommand : SyncCommandBase
    {
        protected string fileName;

        public JoinFileCommand(SyncSessionBase session, string transactionId, string fileName) : base(session, transactionId)
        {
            this.fileName = fileName;
        }

        protected override bool ExecuteCommand()
        {
            try
            {
                // Protocols 0 and 1 never read from the segment files, and when "_00" is missing
                // nothing happens and the command still succeeds.
                if (session.Proto == 0 || session.Proto == 1)
                {
                    // Blocco da 10mb non compresso
                    if (File.Exists(fileName + "_00"))
                    {
                        File.Move(fileName + "_00", fileName);
                    }
                }
                else
                {
                    // Elimina eventuale file di archivio già presente
                    if (File.Exists(fileName))
                    {
                        // Removed first, because File.OpenWrite does not truncate an existing file
                        // and stale bytes could remain past the new data.
                        File.Delete(fileName);
                    }

                    // Blocco compresso
                    string path = Path.GetDirectoryName(fileName);
                    string sourceFiles = "segment_*.compress_??";
                    string[] listOfFiles = Directory.GetFiles(path, sourceFiles);
                    // With no segments no target file is created, and the command still returns
                    // true.
                    if (listOfFiles.Length > 0)
                    {
                        using (BinaryWriter destination = new BinaryWriter(File.OpenWrite(fileName)))
                        {
                            // Ordering by extension puts "_00" before "_01" and so on, which is
                            // the order the parts are joined in.
                            foreach (string source in listOfFiles.OrderBy(f => Path.GetExtension(f)))
                            {
                                using (BinaryReader sourceReader = new BinaryReader(File.OpenRead(source)))
                                {
                                    while (true)
                                    {
                                        // Copies in 512 KiB blocks (524288 bytes), so a large part
                                        // is never read whole into memory; an empty read marks the
                                        // end of the part.
                                        byte[] buffer = sourceReader.ReadBytes(524288);
                                        if (buffer.Length == 0)
                                            break;
                                        destination.Write(buffer);
                                    }
                                }
                                // A part is deleted only after it has been fully copied.
                                File.Delete(source);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }


    }
}
