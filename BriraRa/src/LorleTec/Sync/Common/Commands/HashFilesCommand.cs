/*
 * Renames each file in a folder that matches a search pattern so that its MD5 hash is part of its
 * name. For example "T.compress_00" becomes "T_<md5>.compress_00", the form that
 * PublishArchiveCommand then picks up with its "_*" pattern.
 */
using System;
using System.IO;
using LorleTec.Core.Utils;

namespace LorleTec.Sync.Common.Commands
{
    public class HashFilesCommand : SyncCommandBase
    {
        protected string sourcePath;
        protected string filter;

        public HashFilesCommand(string sourcePath, string filter)
        {
            this.sourcePath = sourcePath;
            this.filter = filter;
        }

        protected override bool ExecuteCommand()
        {
            try
            {
                // Only the top folder is searched for the pattern.
                String[] files = Directory.GetFiles(sourcePath, filter);

                foreach (var f in files)
                {
                    string file = null;

                    // Entries that are not rooted are joined to sourcePath before hashing.
                    if (Path.IsPathRooted(f) == false)
                    {
                        file = Path.Combine(sourcePath, f);
                    }
                    else
                    {
                        file = f;
                    }

                    string md5 = Crypto.ComputeMD5Hash(file);

                    // The hash goes between the base name and the last extension, and the new file
                    // stays in sourcePath.
                    string newFile = Path.Combine(sourcePath, Path.GetFileNameWithoutExtension(file) + "_" + md5 + Path.GetExtension(file));

                    File.Move(f, newFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any IO or hashing failure is wrapped, and files renamed before it keep their new
                // names.
                throw new SyncCommandException(ex.Message, ex);
            }
        }
    }
}
