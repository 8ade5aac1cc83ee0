using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
    /// <summary>
    /// Cuts fileName into numbered parts "_00", "_01", … of up to 5 MB each, matching the layout
    /// the publisher device produces.
    /// </summary>
    public class SplitFileCommand : SyncCommandBase
    {
        #region Properties

        protected string fileName;

        #endregion Properties

        #region New

        public SplitFileCommand(SyncSessionBase session, string transactionId, string fileName) :
            base(session, transactionId)
        {
            this.fileName = fileName;
        }

        #endregion

        #region Constant

        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes per part; for example, a 12 MB file gives _00 and _01
        /// at 5 MB each and _02 at 2 MB.
        /// </summary>
        private const int ChunckLength = 5 * 1024 * 1024; // 5 MB

        #endregion

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                // These protocols get one part: the file is renamed to "_00", and File.Move throws
                // if that name already exists.
                if (session.Proto == ClientDeviceProto.JsonProto || session.Proto == ClientDeviceProto.BinProto)
                {
                    // non è necessario fare lo split
                    // lo rinomino con _00 per allinearmi alla struttura del PublisherDevice

                    File.Move(fileName, fileName + "_00");
                }
                else
                {
                    // An empty source file produces no parts at all.
                    int splitNum = 0;

                    using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
                    {
                        // Generates list of input file byte chunks.
                        while (true)
                        {
                            // Get the next chunk of bytes.
                            byte[] chunk = reader.ReadBytes(ChunckLength);

                            // Make sure we haven't reached the end of the file.
                            if (chunk.Length == 0)
                                break;

                            // Create the new file name.
                            var splitFileName = string.Format("{0}_{1:00}", fileName, splitNum);

                            // Erase a file of the same name if it already exists.
                            if (File.Exists(splitFileName))
                                File.Delete(splitFileName);

                            // Output the chunk to the requested directory.
                            using (BinaryWriter writer = new BinaryWriter(File.OpenWrite(splitFileName)))
                            {
                                writer.Write(chunk);
                            }

                            splitNum += 1;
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

        #endregion
    }
}
