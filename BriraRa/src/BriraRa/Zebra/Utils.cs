/*
 * Turns a raw multi-channel pixel buffer into a 1-bit printer graphic command, either as hex text
 * (EG) or as raw bytes (CG). Both methods average each pixel's first three channels and set a bit
 * for dark pixels. They pack eight pixels per byte, most significant bit first, and end with CRLF.
 * The compressed form runs on the thread pool and returns the bytes through a task.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BriraRa.Zebra
{
    public class Utils
    {
        public static string ImageToExtendedGraphic(int width, int height, int bytesPerPixel, byte[] rawData)
        {
            var printData = new StringBuilder();
            // Row stride in bytes, which assumes rows are tightly packed with no padding; for
            // example, width 200 at 4 bytes per pixel gives 800.
            var destReqBytesWidth = bytesPerPixel * width;
            // The header gives the width in bytes (width / 8, truncated) and the height, followed
            // by two fixed 0 fields.
            printData.Append($"EG {width / 8} {height} {0} {0} ");
            for (var row = 0; row < height; row++)
            {
                // The mask and accumulator reset on every row, so each row starts on a byte
                // boundary and bits left over after a row's last full byte are not emitted.
                var pixelMask = 0x80;
                var hexSegment = 0x00;

                for (var col = 0; col < width; col++)
                {
                    var pixelIndex = col * bytesPerPixel + row * destReqBytesWidth;
                    // Only the first three bytes of a pixel are averaged, so bytesPerPixel must be
                    // at least 3, and any fourth channel is ignored.
                    var average = (rawData[pixelIndex] + rawData[pixelIndex + 1] + rawData[pixelIndex + 2]) / 3;
                    // A pixel counts as dark when its average is at most 191; for example,
                    // (100,100,100) averages 100, and 255 − 100 = 155 ≥ 64, so its bit is set.
                    if (255 - average >= 64) // considera nero solo se "sufficientemente scuro"
                        hexSegment = hexSegment + pixelMask;

                    pixelMask = pixelMask >> 1;
                    // After eight pixels the mask has shifted to zero and the byte is written as
                    // two hex digits; for example, one dark pixel followed by seven light ones
                    // gives 0x80, written as "80".
                    if (pixelMask == 0x00)
                    {
                        // next segment
                        printData.Append(hexSegment.ToString("X2"));
                        pixelMask = 0x80;
                        hexSegment = 0x00;
                    }
                }
            }
            printData.Append("\r\n");
            return printData.ToString();
        }

        public static Task<byte[]> ImageToCompressedGraphic(int width,
            int height,
            int bytesPerPixel,
            byte[] rawData)
        {
            return Task.Run(()=> {
                var destReqBytesWidth = bytesPerPixel * width;

                using (var ms = new MemoryStream())
                {
                    // Uses the same header layout as the extended form but with the CG command;
                    // the bitmap that follows is raw bytes, not hex text.
                    var header = Encoding.ASCII.GetBytes($"CG {width / 8} {height} {0} {0} ");
                    ms.Write(header, 0, header.Length);

                    for (var row = 0; row < height; row++)
                    {
                        var pixelMask = 0x80;
                        var hexSegment = 0x00;

                        for (var col = 0; col < width; col++)
                        {
                            var pixelIndex = col * bytesPerPixel + row * destReqBytesWidth;
                            var average = (rawData[pixelIndex] +
                                           rawData[pixelIndex + 1] +
                                           rawData[pixelIndex + 2]) / 3;
                            if (255 - average >= 64) // considera nero solo se "sufficientemente scuro"
                                hexSegment = hexSegment + pixelMask;

                            pixelMask = pixelMask >> 1;
                            if (pixelMask == 0x00)
                            {
                                // Writes the packed byte itself, half the size of the two hex
                                // characters the extended form emits.
                                ms.WriteByte((byte)(hexSegment & 0xFF));
                                pixelMask = 0x80;
                                hexSegment = 0x00;
                            }
                        }
                    }
                    // Ends with a CR LF terminator, the same as the extended form.
                    ms.WriteByte(0x0D);
                    ms.WriteByte(0x0A);

                    return ms.ToArray();
                }
            });
        }
    }
}
