/*
 * Writes a list of files into a new ZIP archive with Deflate compression, reading each one from
 * sourcePath combined with its name and storing it under that name. Unlike ArchiveFilesCommand, it
 * creates the archive even for an empty list, does not rewrite rooted names and does not skip
 * missing files. Exceptions come back as SyncCommandException.
 */
using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
   //compressione files in filesystem
   public class CompressFilesCommand : SyncCommandBase
   {
      protected string zipFileName;
      protected string sourcePath;
      protected string[] sourceFilesName;

      public CompressFilesCommand(string zipFileName, string sourcePath, string[] sourceFilesName)
      {
         this.zipFileName = zipFileName;
         this.sourcePath = sourcePath;
         this.sourceFilesName = sourceFilesName;
      }

      protected override bool ExecuteCommand()
      {
         try
         {
            using (LorleTec.Core.Archive.ZipStorer zip =
                LorleTec.Core.Archive.ZipStorer.Create(zipFileName, ""))
            {
               foreach (string sourceFileName in sourceFilesName)
               {
                  string sourceRealFileName = Path.Combine(sourcePath, sourceFileName);
                  zip.AddFile(LorleTec.Core.Archive.ZipStorer.Compression.Deflate, sourceRealFileName, sourceFileName, "");
               }
            }

            return true;
         }
         catch (Exception e)
         {
            throw new SyncCommandException(e.Message, e);
         }
      }
   }
}
