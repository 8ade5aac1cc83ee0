/*
 * Renders a report to one PNG image per page. Each page is drawn into an in-memory bitmap,
 * compressed to a temporary file and moved to a PageNNNN.png name in a fixed folder under the temp
 * path. The do-while loop draws at least one page and repeats while report.Render returns true.
 * storage.PageNumber is shared across passes to number the files, and all paths are handed to the
 * print job together at the end.
 */
namespace LorleTec.Reports.Droid
{
    using System;
    using System.Collections.Generic;
    using Android.Graphics;
    using LorleTec.Reports.Engine;
    using LorleTec.Reports.Renders;

    public class PngPrintEngineDroid : PrintEngineDroidBase
    {
        public PngPrintEngineDroid()
            : base()
        {
        }

        public PngPrintEngineDroid(Report report, IStorage storage)
            : base(report, storage)
        {
        }

        /// <summary>
        /// Method to print the image in Android platform
        /// </summary>
        /// <param name="context"></param>
        protected override void PrintReport(PrintJobContext context)
        {
            try
            {
                // This is the number of pixels per report unit, so a page width of 100.3 gives
                // 802.4, which rounds to 802 pixels.
                float dpi = 8.0f;

                string pngFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "one");
                bool morePages;
                int width = (int)Math.Round(report.PageWidth * dpi, 0);
                int height = (int)Math.Round(report.PageHeight * dpi, 0);
                List<string> outputFiles = new List<string>();

                // Pads the width up to a multiple of 8, so 802 becomes 808; the height stays as
                // rounded.
                if (width % 8 != 0)
                    width = width + (8 - width % 8);

                if (!System.IO.Directory.Exists(pngFolder))
                    System.IO.Directory.CreateDirectory(pngFolder);

                do
                {
                    using (Bitmap bmp = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888))
                    {
                        using (Canvas canvas = new Canvas(bmp))
                        {
                            //clear the page with white
                            using (Paint clearPaint = new Paint())
                            {
                                // A new ARGB_8888 bitmap starts out transparent, so the page is
                                // filled with opaque white before the report draws on it.
                                clearPaint.SetARGB(255, 255, 255, 255);
                                clearPaint.SetStyle(Paint.Style.Fill);
                                canvas.DrawRect(0, 0, bmp.Width, bmp.Height, clearPaint);

                                //render the page into memory canvas
                                morePages = this.report.Render(new Renderer(canvas, this.report.PageWidth, this.report.PageHeight), this.storage);
                            }

                            // The image is written to a temporary file first and only moved to its
                            // page name after it is complete.
                            string imageFile = System.IO.Path.GetTempFileName();

                            //save the bitmap in the image
                            using (System.IO.FileStream stream = new System.IO.FileStream(imageFile, System.IO.FileMode.Create))
                            {
                                bmp.Compress(Bitmap.CompressFormat.Png, 100, stream);
                                stream.Flush();
                                stream.Close();
                            }

                            // Names are one-based and zero-padded, so PageNumber 0 gives
                            // Page0001.png and PageNumber 11 gives Page0012.png.
                            string pngFileName = System.IO.Path.Combine(pngFolder, string.Format("Page{0:0000}.png", this.storage.PageNumber + 1));

                            // A file from an earlier run with the same name is removed first,
                            // because File.Move throws when the destination already exists.
                            if (System.IO.File.Exists(pngFileName))
                            {
                                System.IO.File.Delete(pngFileName);
                            }

                            System.IO.File.Move(imageFile, pngFileName);

                            //add the new generated file to output
                            outputFiles.Add(pngFileName);
                            // Frees the bitmap's pixel memory before the surrounding using block
                            // disposes it.
                            bmp.Recycle();

                            // Unlike the PDF engine, this advances after every page, the last one
                            // included, so after the loop PageNumber is one past the last page
                            // written.
                            this.storage.PageNumber += 1;
                        }
                    }
                } while (morePages);

                //update output file
                context.AddOutputFiles(outputFiles.ToArray());
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
