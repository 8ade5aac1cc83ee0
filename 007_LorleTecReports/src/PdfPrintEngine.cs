using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace LorleTec.Reports
{
    /// <summary>
    /// Prints each copy of the report into a PDF file of the temp folder, drawn by PdfRenderer:
    /// header, catalog, page tree, the pages with their font and image resources and content
    /// streams, then the cross-reference table and the trailer. The paper comes from
    /// &lt;setting&gt;&lt;paper&gt;: &lt;size width height/&gt; in millimetres, &lt;margin top bottom left right/&gt;
    /// and &lt;landscape value/&gt;, as the device engines read it.
    /// </summary>
    public class PdfPrintEngine : PrintEngine, IFileService
    {
        private const string PdfVersion = "1.4";

        public PdfPrintEngine()
        {
        }

        public PdfPrintEngine(Report report, IStorage storage) : base(report, storage)
        {
        }

        public Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        protected override TextReader CreateReportStream(Report report)
        {
            return new StreamReader(File.Open(report.TemplateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        protected override void LoadProperties(XElement node)
        {
            XElement paper = node.Descendants("paper").FirstOrDefault();
            if (paper == null)
                throw new Exception("Il nodo <paper> non esiste nel modello xml. File report non valido.");

            foreach (XElement xe in paper.Descendants())
            {
                switch (xe.Name.LocalName.ToLower())
                {
                    case "size":
                        report.PaperName = Shared.AttributeValue(xe, "value");
                        report.PageHeight = int.Parse("0" + Shared.AttributeValue(xe, "height"));
                        report.PageWidth = int.Parse("0" + Shared.AttributeValue(xe, "width"));
                        break;
                    case "margin":
                        report.MarginTop = int.Parse("0" + Shared.AttributeValue(xe, "top"));
                        report.MarginBottom = int.Parse("0" + Shared.AttributeValue(xe, "bottom"));
                        report.MarginLeft = int.Parse("0" + Shared.AttributeValue(xe, "left"));
                        report.MarginRight = int.Parse("0" + Shared.AttributeValue(xe, "right"));
                        break;
                    case "landscape":
                        report.Landscape = bool.Parse(Shared.AttributeValue(xe, "value"));
                        break;
                }
            }
        }

        protected override void PrintReport(Engine.PrintJobContext context)
        {
            PdfObject.Reset();
            double width = ToPoints(report.PageWidth);
            double height = ToPoints(report.PageHeight);

            var contents = new List<string>();
            var pageResources = new List<List<PdfResource>>();
            bool morePages = true;
            while (morePages)
            {
                var content = new StringBuilder();
                var resources = new List<PdfResource>();
                morePages = report.Render(new PdfRenderer(this, content, resources, width, height, MeasureTextFunc), storage);
                contents.Add(content.ToString());
                pageResources.Add(resources);
                if (morePages)
                    storage.PageNumber++;
            }

            // Resource ids were taken while drawing; the document objects follow them.
            var objects = new SortedDictionary<int, string>();
            foreach (PdfResource resource in pageResources.SelectMany(item => item))
            {
                string body = resource.Serialize(PdfVersion);
                objects[resource.Id.Id] = resource is PdfImage ? body : "<<\n" + body + "\n>>\n";
            }
            int catalog = PdfObject.GetNext().Id;
            int pages = PdfObject.GetNext().Id;
            var kids = new List<int>();
            for (int i = 0; i < contents.Count; i++)
            {
                int page = PdfObject.GetNext().Id;
                int stream = PdfObject.GetNext().Id;
                kids.Add(page);
                var fonts = pageResources[i].OfType<PdfFontResource>().Select(item => string.Format("/F{0} {0} 0 R", item.Id.Id));
                var images = pageResources[i].OfType<PdfImage>().Select(item => string.Format("/Im{0} {0} 0 R", item.Id.Id));
                objects[page] = string.Format(CultureInfo.InvariantCulture,
                    "<< /Type /Page /Parent {0} 0 R /MediaBox [0 0 {1} {2}] /Resources << /Font << {3} >> /XObject << {4} >> >> /Contents {5} 0 R >>\n",
                    pages, width, height, string.Join(" ", fonts), string.Join(" ", images), stream);
                objects[stream] = string.Format(CultureInfo.InvariantCulture, "<< /Length {0} >>\nstream\n{1}endstream\n", Encoding.Latin1.GetByteCount(contents[i]), contents[i]);
            }
            objects[catalog] = string.Format("<< /Type /Catalog /Pages {0} 0 R >>\n", pages);
            objects[pages] = string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>\n", string.Join(" ", kids.Select(item => item + " 0 R")), kids.Count);

            string tempFile = Path.GetTempFileName();
            string pdfFile = Path.ChangeExtension(tempFile, ".pdf");
            File.Move(tempFile, pdfFile);
            using (var writer = new StreamWriter(File.Create(pdfFile), Encoding.Latin1))
            {
                writer.NewLine = "\n";
                var refs = new PdfRefs();
                writer.Write("%PDF-" + PdfVersion + "\n%\u00e2\u00e3\u00cf\u00d3\n");
                foreach (var item in objects)
                {
                    refs.StoreXRef(writer, null);
                    writer.Write(string.Format("{0} 0 obj\n{1}endobj\n", item.Key, item.Value));
                }
                writer.Flush();
                long xref = writer.BaseStream.Position;
                writer.Write(string.Format("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1));
                foreach (long offset in refs.XRefs)
                    writer.Write(string.Format("{0:0000000000} 00000 n \n", offset));
                writer.Write(string.Format("trailer\n<< /Size {0} /Root {1} 0 R >>\nstartxref\n{2}\n%%EOF\n", objects.Count + 1, catalog, xref));
            }

            context.AddOutputFiles(pdfFile);
        }

        /// <summary>
        /// Millimetres to points, the scale PdfRenderer draws with.
        /// </summary>
        private static double ToPoints(int mm)
        {
            return Math.Round(mm * 0.0393701 * 72, 4);
        }
    }
}
