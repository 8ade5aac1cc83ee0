/*
 * Wraps one ZipArchive over a FileStream opened to create, read or update a zip file. It adds
 * files, lists entry names and extracts a single entry to disk. Entry names go through the code
 * page 437 encoding registered in the static constructor. Disposing the wrapper disposes the
 * archive, which also closes the file stream because leaveOpen is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace LorleTec.Core.Archive
{
    /// <summary>
    /// Creates and reads zip files, stored or deflated, with entry names in code page 437;
    /// the work is done by System.IO.Compression.
    /// </summary>
    public class ZipStorer : IDisposable
    {
        /// <summary>
        /// The values are the zip method codes; AddFile maps only Store to no compression and
        /// deflates for any other value.
        /// </summary>
        public enum Compression : ushort { Store = 0, Deflate = 8 }

        public class ZipFileEntry
        {
            public string FilenameInZip;
        }

        private static readonly Encoding NamesEncoding;
        private readonly ZipArchive archive;

        static ZipStorer()
        {
            // Code page 437 is not built into .NET Core runtimes, so the provider must be
            // registered before GetEncoding, or that call throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            NamesEncoding = Encoding.GetEncoding(437);
        }

        private ZipStorer(Stream stream, ZipArchiveMode mode)
        {
            archive = new ZipArchive(stream, mode, false, NamesEncoding);
        }

        public static ZipStorer Create(string filename, string comment)
        {
            var zip = new ZipStorer(new FileStream(filename, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create);
            zip.archive.Comment = comment ?? "";
            return zip;
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            // Any access other than Read, Write included, opens the file read-write in Update
            // mode, which ZipArchive needs to rewrite the archive.
            return new ZipStorer(new FileStream(filename, FileMode.Open, access == FileAccess.Read ? FileAccess.Read : FileAccess.ReadWrite),
                access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update);
        }

        public void AddFile(Compression method, string pathname, string filenameInZip, string comment)
        {
            // Backslashes become forward slashes so Windows-style paths are stored as zip folders,
            // for example "img\a.png" becomes "img/a.png".
            var entry = archive.CreateEntryFromFile(pathname, filenameInZip.Replace('\\', '/'),
                method == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
            entry.Comment = comment ?? "";
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            return archive.Entries.Select(e => new ZipFileEntry { FilenameInZip = e.FullName }).ToList();
        }

        public void ExtractFile(ZipFileEntry entry, string filename)
        {
            string folder = Path.GetDirectoryName(filename);
            // A bare file name has no folder part, so nothing is created, and folders that already
            // exist are left as they are.
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            // The true argument makes an existing file at filename be replaced.
            archive.GetEntry(entry.FilenameInZip).ExtractToFile(filename, true);
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
