/*
 * Renders a report into an Android PrintedPdfDocument, writes it to a temporary file, renames that
 * file to a .pdf name and adds it to the print job's output. Each loop pass starts a page numbered
 * from storage.PageNumber, lets report.Render draw on its canvas, and continues while Render
 * returns true. The shared storage carries the page number between passes, and pages is set from
 * it once the document is closed.
 */
namespace LorleTec.Reports.Droid
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Pdf;
    using Android.Print;
    using Android.Print.Pdf;
    using LorleTec.Reports.Engine;
    using LorleTec.Reports.Renders;

    public class PdfPrintEngineDroid : PrintEngineDroidBase
    {
        public PdfPrintEngineDroid()
            : base()
        {
        }

        public PdfPrintEngineDroid(Report report, IStorage storage)
            : base(report, storage)
        {
        }

        /// <summary>
        /// Method to print the PDF for Android platform
        /// </summary>
        /// <param name="printJob"></param>
        protected override void PrintReport(PrintJobContext printJob)
        {
            try
            {
                //get temp file path
                string temFilePath = System.IO.Path.GetTempFileName();

                // The PDF document takes its page setup from these attributes: colour mode, the
                // size held in mediaSize, a 300 by 300 resolution and the report's margins as
                // minimum margins.
                PrintAttributes attributes = new PrintAttributes.Builder()
                .SetColorMode(PrintColorMode.Color)
                .SetMediaSize(mediaSize)
                .SetResolution(new PrintAttributes.Resolution("print", "dpi150", 300, 300))
                .SetMinMargins(new PrintAttributes.Margins(report.MarginLeft, report.MarginTop, report.MarginRight, report.MarginBottom))
                .Build();

                using (var fileStream = System.IO.File.OpenWrite(temFilePath))
                {
                    //Creating instance of pring PdfDocuemnt
                    PrintedPdfDocument doc = new PrintedPdfDocument(Application.Context, attributes);
                    bool morePages = true;
                    // Kept so the page count can be worked out from whatever number storage
                    // already holds when rendering starts.
                    int firstPageNumber = storage.PageNumber;

                    //Start creating document
                    while (morePages)
                    {
                        //Start document pages
                        PdfDocument.Page page = doc.StartPage(storage.PageNumber);
                        // Render returns whether more pages remain, and the renderer is given the
                        // report's page size rather than a pixel size.
                        morePages = report.Render(new LorleTec.Reports.Renders.Renderer(page.Canvas, report.PageWidth, report.PageHeight), storage);

                        //Finish document page
                        doc.FinishPage(page);

                        if (morePages)
                        {
                            // The number only advances when another page follows, so after the
                            // loop PageNumber holds the number of the last page rendered.
                            storage.PageNumber++;
                        }
                    }

                    //Write pdf to local file
                    try
                    {
                        doc.WriteTo(fileStream);
                    }
                    catch (System.IO.IOException e)
                    {
                        throw e;
                    }
                    finally
                    {
                        //Close document
                        doc.Close();
                        doc = null;
                        // For example, starting at 0 and rendering three pages leaves PageNumber
                        // at 2, which gives 2 - 0 + 1 = 3 pages.
                        this.pages = storage.PageNumber - firstPageNumber + 1;
                    }
                }

                //Rename and move temp file in PDF
                string pdfFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(temFilePath), System.IO.Path.GetFileNameWithoutExtension(temFilePath) + ".pdf");

                // GetTempFileName has already created the .tmp file, so moving it keeps the same
                // folder and base name and only swaps the extension.
                System.IO.File.Move(temFilePath, pdfFileName);

                //Update output file
                printJob.AddOutputFiles(pdfFileName);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
