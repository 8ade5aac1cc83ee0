using System.IO;

namespace LorleTec.Reports
{
    /// <summary>
    /// Opens the files a report draws, such as pictures.
    /// </summary>
    public interface IFileService
    {
        Stream OpenRead(string path);
    }
}
