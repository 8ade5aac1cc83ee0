/*
 * Draws report elements as PDF page content, appending operators to a shared text buffer and
 * registering the images and fonts they use in a shared resource list. Positions arrive in
 * millimetres and are converted to points by ToCurrentX. ToCurrentY also flips the axis, so Y
 * grows downward from the top of the page as in the report layout. Fonts are reused by name and
 * style through GetFontResourceId, whereas every image call adds a new resource with a fresh
 * object number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Hjg.Pngcs;

namespace LorleTec.Reports
{
    class PdfRenderer : IRender
    {
        StringBuilder output;
        List<PdfResource> resources;
        /// <summary>
        /// ISO-8859-1 turns each character into one byte for the hex strings written by DrawString.
        /// </summary>
        Encoding iso = Encoding.GetEncoding("ISO-8859-1");
        double pageWidth;
        double pageHeight;
        IFileService storage;
        Func<string, Font, TextSize> measureTextFunc;

        public PdfRenderer(IFileService storage, StringBuilder output, List<PdfResource> resources, double pageWidth, double pageHeight, Func<string, Font, TextSize> measureTextFunc)
        {
            this.storage = storage;
            this.output = output;
            this.resources = resources;
            this.pageWidth = pageWidth;
            this.pageHeight = pageHeight;
            this.measureTextFunc = measureTextFunc;
        }

        public void DrawImage(string filename, Rectangle destrect)
        {
            PdfImage img = new PdfImage(PdfObject.GetNext(), filename, storage);
            DrawImage(img, destrect);
        }

        public void DrawImage(byte[] data, Rectangle destrect)
        {
            PdfImage img = new PdfImage(PdfObject.GetNext(), data, storage);
            DrawImage(img, destrect);
        }
        /// <summary>
        /// The image's user space is a unit square, so the cm matrix scales it to the target size
        /// in points and places its lower-left corner at the rectangle's bottom edge, which is why
        /// Y + Height is used.
        /// </summary>
        private void DrawImage(PdfImage img, Rectangle destrect)
        {
            resources.Add(img);

            // ToCurrentX serves both sizes because it only scales and does not flip the axis.
            double destrectWidth = ToCurrentX(destrect.Width);
            double destrectHeight = ToCurrentX(destrect.Height);

            // q and Q save and restore the graphics state, so the cm matrix affects only this
            // image.
            output.AppendLine("q");
            // Sizes are rounded and kept at least 1 point.
            double x = System.Math.Max(1.0, Math.Round((double)destrectWidth));
            double y = System.Math.Max(1.0, Math.Round((double)destrectHeight));

            output.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} 0 0 {1} {2} {3} cm", x, y, ToCurrentX(destrect.X), ToCurrentY(destrect.Y + destrect.Height)));
            output.AppendLine(string.Format(CultureInfo.InvariantCulture, "/Im{0} Do", img.Id.Id));
            output.AppendLine("Q");
        }

        public void DrawLine(float width, Color color, Point pt1, Point pt2)
        {
            // Builds a path from pt1 to pt2 and strokes it; both Y values are raised 6 points
            // after the flip.
            output.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} m", ToCurrentX(pt1.X), ToCurrentY(pt1.Y) + 6));
            output.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} l", ToCurrentX(pt2.X), ToCurrentY(pt2.Y) + 6));
            // The width is formatted in the current culture and any comma is turned into a point,
            // so 0.5 is written as 0.5 even where the decimal separator is a comma.
            output.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} w", width.ToString().Replace(',', '.')));
            output.AppendLine("s");
        }

        public void DrawRectangle(float width, Color color, Rectangle rect)
        {

        }

        public void DrawString(string s, Font font, Color color, Rectangle rect, StringAlignment alignment)
        {
            // Carriage returns become spaces.
            s = s.Replace('\r', ' ');

            int fontId = GetFontResourceId(font);

            // The text becomes ISO-8859-1 bytes written as a hex string, so characters outside
            // that set become the encoding's replacement character.
            byte[] isoBytes = Encoding.Convert(Encoding.Unicode, iso, Encoding.Unicode.GetBytes(s));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in isoBytes)
                sb.Append(b.ToString("X2"));

            double x;
            output.AppendLine("BT");
            output.AppendLine(string.Format(CultureInfo.InvariantCulture, "  /F{0} {1} Tf", fontId, font.Size));
            // When there is no width, no measuring function, or a measured width of zero, the text
            // starts at rect.X whatever the alignment.
            if (rect.Width <= 0)
                x = rect.X;
            else
            {
                var textSize = measureTextFunc?.Invoke(s, font) ?? TextSize.Empty;
                if (textSize.Width == 0)
                {
                    x = rect.X;
                }
                else
                {
                    // Example: X 10, Width 100 and a measured width of 40 give 40 for Center (10 +
                    // 30) and 70 for Right (10 + 100 - 40); other alignments stay at 10.
                    switch (alignment)
                    {
                        case StringAlignment.Center:
                            x = rect.X + (int)(Math.Round((rect.Width - textSize.Width) / 2.0));
                            break;

                        case StringAlignment.Right:
                            x = rect.X + rect.Width - textSize.Width;
                            break;

                        default:
                            x = rect.X;
                            break;
                    }
                }
            }
            // Td places the text origin at the rectangle's top Y after conversion.
            output.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} {1} Td", ToCurrentX(x), ToCurrentY(rect.Y)));
            output.AppendLine(string.Format(CultureInfo.InvariantCulture, "  <{0}> Tj", sb));
            output.AppendLine("ET");
        }


        /// <summary>
        /// Converts millimetres to points as mm × 0.0393701 inches × 72, rounded to four decimals,
        /// so 10 gives 28.3465.
        /// </summary>
        double ToCurrentX(double x)
        {
            return Math.Round(x * 0.0393701 * 72, 4);
        }

        /// <summary>
        /// Uses the same scaling, measured down from pageHeight, which must already be in points;
        /// with pageHeight 842, Y 10 gives 813.6535.
        /// </summary>
        double ToCurrentY(double y)
        {
            return Math.Round(pageHeight - (y * 0.0393701 * 72), 4);
        }

        /// <summary>
        /// Builds the PDF base name from the font name and style, such as "Name,BoldItalic" for
        /// bold italic. It reuses a registered font resource with that name, ignoring case, or
        /// registers a new one, and returns its object number for the /F operand.
        /// </summary>
        int GetFontResourceId(Font font)
        {
            try
            {
                string stile = "";
                if ((font.Style & FontStyle.Bold) == FontStyle.Bold)
                {
                    stile += "Bold";
                }
                if ((font.Style & FontStyle.Italic) == FontStyle.Italic)
                {
                    stile += "Italic";
                }
                if (!string.IsNullOrEmpty(stile))
                {
                    stile = "," + stile;
                }

                string fontName = font.Name + stile;

                var fontResource = (from item in resources
                                    where (string.Compare((item as PdfFontResource)?.FontName ?? "", fontName, StringComparison.OrdinalIgnoreCase) == 0)
                                    select item).FirstOrDefault();

                if (fontResource == null)
                {
                    fontResource = new PdfFontResource(PdfObject.GetNext(), fontName);
                    resources.Add(fontResource);
                }
                return fontResource.Id.Id;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
