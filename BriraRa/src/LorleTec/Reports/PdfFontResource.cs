/*
 * Describes a standard Type1 font by name as a PDF resource, writing its dictionary entries
 * without the surrounding brackets.
 */
using System.Globalization;
using System.Text;

namespace LorleTec.Reports
{
    internal class PdfFontResource : PdfResource
    {
        public PdfFontResource(PdfObject id, string fontName) : base(id)
        {
            FontName = fontName;
        }

        public string FontName { get; private set; }
        
        public override string Serialize(string pdfVersion)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("  /Type /Font");
            sb.AppendLine("  /Subtype /Type1");
            sb.AppendLine("  /Encoding /WinAnsiEncoding");
            // The base font name includes any style suffix, as in "Name,Bold" built by
            // PdfRenderer, and the line ends without a newline.
            sb.Append(string.Format(CultureInfo.InvariantCulture, "  /BaseFont /{0}", FontName));

            return sb.ToString();
        }
    }
}
