/*
 * Names a paper format together with its width and height.
 */
using Hjg.Pngcs;

namespace LorleTec.Reports
{
    class PaperSize
    {
        public string PaperName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
