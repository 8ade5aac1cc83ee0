/*
 * Applies a ZIP of file changes to a destination folder, for protocol 2 and later. The archive is
 * read twice: the first pass removes the file named by each entry ending in "_deleted", and the
 * second extracts every other entry, so all removals happen before any file is written. Every
 * target path is checked to stay inside destPath, and files being removed or replaced go to a
 * hidden "cestino" subfolder when useTrash is set. A missing archive does nothing and returns
 * true.
 */
using System;
using System.Collections.Generic;
using LorleTec.Core.Archive;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
   //decompressione per versioni 2 e successive in filesystem
   public class ReconcileFileCommand : SyncCommandBase
   {

      protected string zipFileName;
      protected string destPath;
      /// <summary>
      /// When true, files about to be removed or overwritten are first moved into the trash folder;
      /// when false, removals delete the file outright.
      /// </summary>
      protected bool useTrash;

      public ReconcileFileCommand(SyncSessionBase session, string transactionId, string zipFileName, string destPath, bool useTrash = true) : base(session, transactionId)
      {
         this.zipFileName = zipFileName;
         this.destPath = destPath;
         this.useTrash = useTrash;
      }

      /// <summary>
      /// Throws IOException unless destFileName, once fully resolved, lies under destPath (the
      /// current folder when destPath is empty). The appended separator keeps sibling folders out:
      /// with base "C:\out\", an entry "..\out2\x.txt" resolves to "C:\out2\x.txt" and is rejected,
      /// as is "..\x.txt".
      /// </summary>
      private void CheckDestFileName(string destFileName, string fileNameInZip)
      {
         string basePath = Path.GetFullPath(String.IsNullOrEmpty(destPath) ? "." : destPath);
         if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
         {
            basePath += Path.DirectorySeparatorChar;
         }
         string fullFileName = Path.GetFullPath(destFileName);
         if (!fullFileName.StartsWith(basePath, StringComparison.Ordinal))
         {
            throw new IOException(string.Format("percorso elemento {0} non valido", fileNameInZip));
         }
      }

      /// <summary>
      /// Builds an unused name in a hidden "cestino" folder next to the file, as
      /// "{name}_{ddMMyyyyHHmmss}_{n}{ext}", creating the folder if needed. The time is read once,
      /// so only n grows, starting at 1: "a.txt" becomes "cestino\a_{time}_1.txt", or "_2" if that
      /// name is taken.
      /// </summary>
      private string GetTrashFileName(string destFileName)
      {
         string ret = "";
         int index = 0;
         DateTime d = DateTime.Now;
         do
         {
            index += 1;
            string name = String.Format("{0}_{2:ddMMyyyyHHmmss}_{3}{1}", Path.GetFileNameWithoutExtension(destFileName), Path.GetExtension(destFileName), d, index);
            string newDir = Path.Combine(Path.GetDirectoryName(destFileName), "cestino");
            if (!Directory.Exists(newDir))
            {
               DirectoryInfo di = Directory.CreateDirectory(newDir);
               di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }
            ret = Path.Combine(newDir, name);
         } while (File.Exists(ret));
         return ret;
      }

      protected override bool ExecuteCommand()
      {
         try
         {
            // Older protocols are rejected before the archive is opened.
            if (session.Proto < 2)
               throw new NotSupportedException("Protocollo 0 non supportato");

            if (File.Exists(zipFileName))
            {

               using (ZipStorer zip = ZipStorer.Open(zipFileName, FileAccess.Read))
               {

                  foreach (ZipStorer.ZipFileEntry zfe in zip.ReadCentralDir())
                  {
                     string destFileName = Path.Combine(destPath, zfe.FilenameInZip);

                     if (destFileName.EndsWith("_deleted", StringComparison.OrdinalIgnoreCase))
                     {
                        try
                        {
                           // Cuts the 8 characters of "_deleted", so entry "sub\a.txt_deleted"
                           // targets "sub\a.txt"; the containment check runs on the shortened
                           // path.
                           destFileName = destFileName.Remove(destFileName.Length - 8);
                           CheckDestFileName(destFileName, zfe.FilenameInZip);
                           if (File.Exists(destFileName))
                           {
                              if (useTrash)
                              {
                                 File.Move(destFileName, GetTrashFileName(destFileName));
                              }
                              else
                              {
                                 File.Delete(destFileName);
                              }
                           }
                        }
                        catch (Exception ex)
                        {
                           throw new Exception(string.Format("eliminazione elemento {0} eccezione: {1}", destFileName, ex.Message), ex);
                        }
                     }
                  }
               }

               using (ZipStorer zip = ZipStorer.Open(zipFileName, FileAccess.Read))
               {

                  foreach (ZipStorer.ZipFileEntry zfe in zip.ReadCentralDir())
                  {
                     string destFileName = Path.Combine(destPath, zfe.FilenameInZip);

                     if (!destFileName.EndsWith("_deleted", StringComparison.OrdinalIgnoreCase))
                     {
                        try
                        {
                           CheckDestFileName(destFileName, zfe.FilenameInZip);
                           // An existing file is moved aside only when useTrash is set; otherwise
                           // it stays where it is and ExtractFile writes to the same path.
                           if (useTrash && File.Exists(destFileName))
                           {
                              File.Move(destFileName, GetTrashFileName(destFileName));
                           }
                           zip.ExtractFile(zfe, destFileName);
                        }
                        catch (Exception ex)
                        {
                           // Each per-entry error carries the entry name; the outer handler then
                           // adds its own prefix and wraps it in SyncCommandException.
                           throw new Exception(string.Format("decompressione elemento {0} eccezione: {1}", zfe.FilenameInZip, ex.Message), ex);
                        }

                     }
                  }

               }
            }
            return true;
         }
         catch (Exception e)
         {
            throw new SyncCommandException(string.Format("UnCompressFileCommand: {0}", e.Message), e);
         }
      }
   }
}
