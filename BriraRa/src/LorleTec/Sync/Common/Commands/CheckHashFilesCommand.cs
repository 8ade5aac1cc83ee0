/*
 * Verifies the files in a folder that match a filter, taking each file's expected hash from its
 * own name, and renames the files that pass. The first mismatch stops the loop and returns false,
 * and files checked before it stay renamed. An empty folder returns true.
 */
using System;
using System.IO;


namespace LorleTec.Sync.Common.Commands
{
   public class CheckHashFilesCommand : SyncCommandBase
   {
      protected string sourcePath;
      protected string filter;

      public CheckHashFilesCommand(string sourcePath, string filter)
      {
         this.sourcePath = sourcePath;
         this.filter = filter;
      }

      protected override bool ExecuteCommand()
      {
         try
         {
            bool checkHash = true;
            foreach (string sourceFileName in Directory.GetFiles(sourcePath, filter))
            {
               // Names are expected as "{segment}_{hash}": "0003_ab12.seg" gives hash "ab12" and,
               // on a match, is renamed "segment_0003.seg"; with any other number of underscores
               // the expected hash stays empty.
               string[] segmentNameSplit = Path.GetFileNameWithoutExtension(sourceFileName).Split('_');
               string hash = "";
               if (segmentNameSplit.Length == 2)
               {
                  hash = segmentNameSplit[1];
               }

               checkHash = (new CheckHashFileCommand(sourceFileName, hash)).Execute();

               if (!checkHash)
                  break;

               string newSourceFile = Path.Combine(sourcePath, "segment_" + segmentNameSplit[0] + Path.GetExtension(sourceFileName));
               File.Move(sourceFileName, newSourceFile);
            }

            return checkHash;
         }
         catch (Exception e)
         {
            throw new SyncCommandException(e.Message, e);
         }
      }
   }
}
