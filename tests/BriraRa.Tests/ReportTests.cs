/*
 * Tests for a report engine. They build an in-memory DataSet with a one-row header table and a
 * grouped detail table, print it to PDF, read each file's text back through the external pdftotext
 * tool and check rows, group totals and page breaks. Other tests compare two PNG renderings to
 * check that a rectangle field only changes pixels along its border, and check that a subreport
 * prints the rows of a DataTable column. The rest check that a template with a missing attribute
 * fails with a FieldLoadException that wraps an InvalidPropertyException, and evaluate a
 * unit-conversion formula. Every PDF is deleted after its text is read.
 */
using System.Data;
using System.Diagnostics;
using System.Xml.Linq;
using LorleTec.Core.Math;
using LorleTec.Reports;
using LorleTec.Reports.Engine;
using LorleTec.Reports.Exceptions;

namespace BriraRa.Tests;

public class ReportTests
{
    /// <summary>
    /// Templates are read from a ReportData folder beside the test binaries, so they must be copied
    /// into the build output.
    /// </summary>
    static string Template(string name) => Path.Combine(AppContext.BaseDirectory, "ReportData", name);

    /// <summary>
    /// Groups are added in the order given, and CodArt and Importo keep counting across groups:
    /// Document(("A", 2), ("B", 1)) gives Art01 10.5 and Art02 11.5 in A, then Art03 12.5 in B.
    /// </summary>
    static DataSet Document(params (string gruppo, int righe)[] gruppi)
    {
        var ds = new DataSet();
        var tes = ds.Tables.Add("DocTes");
        tes.Columns.Add("Cliente", typeof(string));
        tes.Rows.Add("Caffè Rossi");
        var rig = ds.Tables.Add("DocRig");
        rig.Columns.Add("Gruppo", typeof(string));
        rig.Columns.Add("CodArt", typeof(string));
        rig.Columns.Add("Importo", typeof(decimal));
        rig.Columns.Add("Lotti", typeof(DataTable));
        foreach (var (gruppo, righe) in gruppi)
            for (int i = 0; i < righe; i++)
                rig.Rows.Add(gruppo, $"Art{rig.Rows.Count + 1:00}", 10.5m + rig.Rows.Count, DBNull.Value);
        return ds;
    }

    /// <summary>The text of a PDF as pdftotext lays it out, pages split by \f, and what pdftotext wrote to its error output.</summary>
    internal static (string Text, string Errors) PdfText(string pdf)
    {
        var p = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{pdf}\" -") { RedirectStandardOutput = true, RedirectStandardError = true });
        string text = p.StandardOutput.ReadToEnd();
        string errors = p.StandardError.ReadToEnd();
        p.WaitForExit();
        return (text, errors);
    }

    // Prints every copy to PDF with the OS driver's engine and returns the text of each copy's file, pages split by \f.
    static string[] Print(string template, DataSet ds, int copies = 1)
    {
        var engine = new LorleTec.Reports.Droid.PdfPrintEngineDroid(new Report(template), new DataSetStorage(ds, "DocRig"));
        PrintJob job = engine.Print(new PrintOptions { Copie = copies });
        return Enumerable.Range(0, copies).Select(copy =>
        {
            // Assert.Single requires each copy to produce exactly one output file.
            var pdf = Assert.Single(job.GetOutputFiles(copy));
            var (text, errors) = PdfText(pdf);
            // Anything pdftotext writes to its error output fails the test.
            Assert.Equal("", errors);
            File.Delete(pdf);
            return text;
        }).ToArray();
    }

    [Fact]
    public void GroupedDocumentPrintsEveryRowGroupTotalsAndPagesToPdf()
    {
        var ds = Document(("A", 14), ("B", 3), ("C", 2));
        // RemoveEmptyEntries drops the empty piece after the final form feed, so pages.Last() is
        // the real last page.
        var pages = Print(Template("report.xml"), ds)[0].Split('\f', StringSplitOptions.RemoveEmptyEntries);
        string text = string.Join("\n", pages);

        foreach (DataRow row in ds.Tables["DocRig"].Rows)
            Assert.Contains($"{row["CodArt"]} ", text);
        Assert.Contains("Caffè Rossi", pages[0]);
        foreach (var gruppo in new[] { "A", "B", "C" })
        {
            var rows = ds.Tables["DocRig"].Select($"Gruppo = '{gruppo}'");
            Assert.Contains($"Gruppo {gruppo}", text);
            // Group A holds rows 10.5 to 23.5, so its total is 238.00; B gives 76.50 and C gives
            // 56.00, so the document total checked below is 370.50.
            Assert.Contains($"Totale gruppo {rows.Sum(r => (decimal)r["Importo"]):0.00}", text);
        }
        Assert.Contains($"Totale documento {ds.Tables["DocRig"].Rows.Cast<DataRow>().Sum(r => (decimal)r["Importo"]):0.00}", pages.Last());
        // 14 rows overflow the first page, and each group footer breaks the page.
        Assert.DoesNotContain("Art14", pages[0]);
        // Single also requires exactly one page to show the header of group B.
        Assert.DoesNotContain("Gruppo A", pages.Single(p => p.Contains("Gruppo B")));
        // The page number on the last page must equal the number of pages pdftotext split out.
        Assert.Contains($"Pagina {pages.Length}", pages.Last());

        // A rectangle drawn on the page image changes only its border, not the area inside it.
        SkiaSharp.SKBitmap FirstPage(params XElement[] fields)
        {
            var doc = XDocument.Load(Template("report.xml"));
            // Single requires exactly one picture field in the template; calling with no fields
            // simply removes it.
            doc.Descendants("field").Single(field => (string)field.Attribute("type") == "picture").ReplaceWith(fields);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            doc.Save(file);
            var png = new LorleTec.Reports.Droid.PngPrintEngineDroid(new Report(file), new DataSetStorage(ds, "DocRig")).Print(new PrintOptions { Copie = 1 }).GetOutputFiles(0)[0];
            File.Delete(file);
            return SkiaSharp.SKBitmap.Decode(png);
        }
        using var plain = FirstPage();
        using var boxed = FirstPage(XElement.Parse("<field type=\"rectangle\" name=\"riquadro\"><width value=\"1\"/><color value=\"FF000000\"/><location x=\"40\" y=\"1\" width=\"50\" height=\"6\"/></field>"));
        // The flat index i is split into x = i % Width and y = i / Width, and both bitmaps are
        // read with the size of the plain one.
        int changed = Enumerable.Range(0, plain.Width * plain.Height).Count(i => plain.GetPixel(i % plain.Width, i / plain.Width) != boxed.GetPixel(i % plain.Width, i / plain.Width));
        // The upper bound works out to 2 * 56 * 8 * 2 = 1792 pixels, and at least one pixel must
        // change.
        Assert.InRange(changed, 1, 2 * (50 + 6) * 8 * 2);
    }

    [Fact]
    public void SubreportPrintsTheRowsOfTheDataTableColumnInEveryCopy()
    {
        var ds = Document(("A", 2));
        foreach (DataRow row in ds.Tables["DocRig"].Rows)
        {
            var lotti = new DataTable("Lotti");
            lotti.Columns.Add("Lotto", typeof(string));
            // Each lot is named after its row's CodArt, so the order of lines shows which row each
            // lot follows.
            lotti.Rows.Add($"L{row["CodArt"]}-1");
            lotti.Rows.Add($"L{row["CodArt"]}-2");
            row["Lotti"] = lotti;
        }

        foreach (string text in Print(Template("subreport.xml"), ds, copies: 2))
        {
            var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToList();
            // Exact equality also means nothing else prints, not even the header customer.
            Assert.Equal(new[] { "Art01", "LArt01-1", "LArt01-2", "Art02", "LArt02-1", "LArt02-2" }, lines);
            // A lot stands right under its row, with no empty band between them.
            Assert.Matches(@"Art01\n *LArt01-1\n", text);
        }
    }

    [Fact]
    public void MissingTemplateAttributeRaisesInvalidPropertyException()
    {
        var doc = XDocument.Load(Template("report.xml"));
        doc.Descendants("location").First().Attribute("height").Remove();
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        doc.Save(file);
        try
        {
            // The storage is null because the template must fail while it loads, and the loop
            // below unwraps however many exceptions enclose the FieldLoadException.
            var ex = Assert.ThrowsAny<Exception>(() => new LorleTec.Reports.Droid.PdfPrintEngineDroid(new Report(file), null));
            while (ex is not FieldLoadException)
                ex = ex.InnerException;
            // The first location element in report.xml belongs to the field named logo.
            Assert.Equal("logo", ((FieldLoadException)ex).Field.Name);
            Assert.Equal("location.height", Assert.IsType<InvalidPropertyException>(ex.InnerException).PropertyName);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void UnitConversionFormulaHonoursPrecedenceAndItsQuantity()
    {
        // As ArticoloUm converts a quantity: QTA is set in Variables, then the postfix is evaluated.
        var function = new Function();
        function.Parse("-QTA + (QTA * 2.5 - 1) / 2 ^ 2");
        function.Infix2Postfix();
        var list = function.Variables;
        for (int i = 0; i < list.Count; i++)
            list[i] = new Symbol { m_name = list[i].m_name, m_value = 8, m_type = list[i].m_type };
        function.Variables = list;
        function.EvaluatePostfix();
        // With QTA = 8, 2 ^ 2 is taken before the division, so the result is -8 + 19 / 4 = -3.25.
        Assert.Equal(-8 + (8 * 2.5 - 1) / 4, function.ResultAsDouble);
    }
}
