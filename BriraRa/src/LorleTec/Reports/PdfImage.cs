/*
 * Turns a PNG, read either from a file through the file service or from an in-memory byte array,
 * into a PDF image XObject with an ASCII-hex stream. Serialize writes the image dictionary, then
 * reads each row and emits every pixel as three two-digit hex components. Any alpha is blended
 * over white, so the output carries no transparency. The reader is ended in a finally block
 * whether or not writing succeeds.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Hjg.Pngcs;

namespace LorleTec.Reports
{
    internal class PdfImage : PdfResource
    {
        IFileService storage;
        public string Filename { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// Each public constructor sets exactly one source, either the file name or the data; the
        /// private one stores both.
        /// </summary>
        public PdfImage(PdfObject id, string fileName, IFileService storage) : this(id, fileName, null, storage) { }
        public PdfImage(PdfObject id, byte[] data, IFileService storage) : this(id, null, data, storage) { }
        private PdfImage(PdfObject id, string fileName, byte[] data, IFileService storage) : base(id)
        {
            this.storage = storage;
            Filename = fileName;
            Data = data;
        }

        public override string Serialize(string pdfVersion)
        {
            
            PngReader pngr;

            // Data takes precedence: when it is set, the file name and the file service are not
            // used.
            Stream stream = Data != null ? new MemoryStream(Data) : storage.OpenRead(Filename);
            // The second argument is the file name, or a fixed text when the bytes come from data.
            pngr = FileHelper.CreatePngReader(stream, Data != null ? "DB Field" : Filename);

            // With this set, ending the reader also closes the stream opened above.
            pngr.ShouldCloseStream = true;

            try
            {
                StringBuilder output = new StringBuilder();

                output.AppendLine("<< /Type /XObject");
                output.AppendLine("/Subtype /Image");
                output.AppendLine(string.Format(CultureInfo.InvariantCulture, "/Width {0}", pngr.ImgInfo.Cols));
                output.AppendLine(string.Format(CultureInfo.InvariantCulture, "/Height {0}", pngr.ImgInfo.Rows));
                output.AppendLine("/ColorSpace /DeviceRGB");
                output.AppendLine(string.Format(CultureInfo.InvariantCulture, "/BitsPerComponent {0}", pngr.ImgInfo.BitDepth));
                // The length is rows times columns times three RGB components, times two
                // hex digits per byte. For a 10x20 RGBA image that is 10*20*3*2 = 1200.
                output.AppendLine(string.Format(CultureInfo.InvariantCulture, "/Length {0}", pngr.ImgInfo.Rows * pngr.ImgInfo.Cols * 3 * 2));
                output.AppendLine("/Filter /ASCIIHexDecode >>");
                output.AppendLine("stream");

                int s = 0;
                for (int i = 0; i < pngr.ImgInfo.Rows; i++)
                {
                    // The row holds Channels bytes per pixel, matching the step taken at the end
                    // of the inner loop.
                    byte[] line = pngr.ReadRowByte(i).GetScanlineByte();

                    // j moves one whole pixel per pass (it is advanced at the bottom), while x
                    // moves through the colour bytes of that pixel.
                    for (int j = 0; j < line.Length; )
                    {
                        int x = j;
                        //Byte 0 == Red
                        //Byte 1 == Green
                        //Byte 2 == Blue
                        //Byte 3 == Alpha Channel
                        double Alpha;
                        // The alpha sample is the pixel's last channel; if the row ends early, the
                        // pixel counts as opaque.
                        if (pngr.ImgInfo.Alpha)
                        {
                            if (j + pngr.ImgInfo.Channels - 1 < line.Length)
                                Alpha = line[j + pngr.ImgInfo.Channels - 1] / 255.0;
                            else
                                Alpha = 1.0;
                        }
                        else
                            Alpha = 1.0;

                        double R, G, B;

                        // A fully transparent pixel is written as white.
                        if (Alpha == 0)
                            R = G = B = 255;
                        else
                        {
                            //Blend the pixel over a white background
                            double V = ((1.0 - Alpha) * 255.0);
                            // A single colour channel, with or without alpha, means grey or a
                            // palette index, and that one byte fills R, G and B.
                            if (pngr.ImgInfo.Channels - (pngr.ImgInfo.Alpha ? 1 : 0) == 1)
                            {
                                // One grey or palette byte per pixel gives all three components.
                                int[] rgb = { line[x], line[x], line[x] };
                                // For indexed images the palette entry's RGB overwrites the grey
                                // triple.
                                if (pngr.ImgInfo.Indexed)
                                    pngr.GetMetadata().GetPLTE().GetEntryRgb(line[x], rgb);
                                R = Math.Min(255, Math.Round(V + Alpha * rgb[0]));
                                G = Math.Min(255, Math.Round(V + Alpha * rgb[1]));
                                B = Math.Min(255, Math.Round(V + Alpha * rgb[2]));
                            }
                            else
                            {
                            // Several colour channels are read in the order R, G, B, and a missing
                            // byte counts as 255. Worked blend: alpha 128 gives Alpha ≈ 0.502 and
                            // V ≈ 127.0, so a red of 200 becomes round(127.0 + 100.4) = 227,
                            // written as E3.
                            R = Math.Min(255, Math.Round(V + Alpha * line[x++]));
                            if (x < line.Length)
                                G = Math.Min(255, Math.Round(V + Alpha * line[x++]));
                            else
                                G = Math.Min(255, Math.Round(V + Alpha * 255.0));
                            if (x < line.Length)
                                B = Math.Min(255, Math.Round(V + Alpha * line[x++]));
                            else
                                B = Math.Min(255, Math.Round(V + Alpha * 255));
                            }
                        }


                        // Each component is written as two upper-case hex digits, so 10 becomes
                        // 0A.
                        output.Append(((int)R).ToString("X").PadLeft(2, '0'));
                        output.Append(((int)G).ToString("X").PadLeft(2, '0'));
                        output.Append(((int)B).ToString("X").PadLeft(2, '0'));
                        s++;
                        j += pngr.ImgInfo.Channels;
                    }

                }

                output.AppendLine("");
                output.AppendLine("endstream");

                return output.ToString();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Ending the reader here also closes the stream, even when reading fails.
                pngr.End();
            }
        }


    }
}
