using System.IO;
using Hjg.Pngcs;

namespace LorleTec.Reports
{
    /// <summary>
    /// PNG reader over an open stream; the name is used only in error messages.
    /// </summary>
    static class FileHelper
    {
        public static PngReader CreatePngReader(Stream stream, string filename)
        {
            return new PngReader(stream, filename);
        }
    }
}
