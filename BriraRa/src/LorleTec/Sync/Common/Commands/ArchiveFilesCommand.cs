/*
 * Writes a list of files into a new ZIP archive without compression (Store). A rooted name is read
 * from that path and stored under the path with colons and leading slashes removed. A relative
 * name is read from sourcePath and stored as given. An empty list creates no archive and still
 * returns true, and exceptions are rethrown as SyncCommandException.
 */
using System;
using System.IO;
using LorleTec.Core.Archive;

namespace LorleTec.Sync.Common.Commands
{
   // compressione files in filesystem
   public class ArchiveFilesCommand : SyncCommandBase
   {
      protected string archiveFileName;
      protected string sourcePath;
      protected string[] sourceFilesName;
      /// <summary>
      /// When true, names whose file does not exist are left out of the archive instead of being
      /// passed to AddFile.
      /// </summary>
      protected bool ignoreMissingFile;

      public ArchiveFilesCommand(string archiveFileName, string sourcePath, string[] sourceFilesName) : this(archiveFileName, sourcePath, sourceFilesName, false)
      {
      }

      public ArchiveFilesCommand(string archiveFileName, string sourcePath, string[] sourceFilesName, bool ignoreMissingFile)
      {
         this.archiveFileName = archiveFileName;
         this.sourcePath = sourcePath;
         this.sourceFilesName = sourceFilesName;
         this.ignoreMissingFile = ignoreMissingFile;
      }

      protected override bool ExecuteCommand()
      {
         try
         {
            // With no names the archive file is not created at all.
            if (sourceFilesName.Length > 0)
            {
               using (ZipStorer zip = ZipStorer.Create(archiveFileName, ""))
               {
                  foreach (string sourceFileName in sourceFilesName)
                  {
                     string sourceRealFileName;
                     string sourceVirtFileName;

                     if (Path.IsPathRooted(sourceFileName))
                     {
                        sourceRealFileName = sourceFileName;
                        sourceVirtFileName = FullToRelativePath(sourceFileName);
                     }
                     else
                     {
                        sourceRealFileName = Path.Combine(sourcePath, sourceFileName);
                        sourceVirtFileName = sourceFileName;
                     }

                     bool realFileFounded = File.Exists(sourceRealFileName);
                     // A file is skipped only when it is missing and ignoreMissingFile is set; a
                     // missing file with the flag off is still passed to AddFile.
                     if ((realFileFounded) || (!realFileFounded && !ignoreMissingFile))
					   {
                        zip.AddFile(ZipStorer.Compression.Store, sourceRealFileName, sourceVirtFileName, "");
					   }
                  }
               }
            }

            return true;
         }
         catch (Exception e)
         {
            throw new SyncCommandException(e.Message, e);
         }

      }

      /// <summary>
      /// Turns an absolute path into an entry name by dropping every colon and then any leading
      /// slashes or backslashes, e.g. "C:\data\a.txt" gives "C\data\a.txt" and "\\host\share\b.txt"
      /// gives "host\share\b.txt"; null or empty input gives an empty string.
      /// </summary>
      private string FullToRelativePath(string fileName)
      {
         string ret = "";
         if (!String.IsNullOrEmpty(fileName))
         {
            ret = fileName;
            //rimuove eventuale root 
            ret = ret.Replace(":", "");

            while (ret.StartsWith("\\") || ret.StartsWith("/"))
            {
               ret = ret.Substring(1);
            }
         }
         return ret;
      }
   }
}
