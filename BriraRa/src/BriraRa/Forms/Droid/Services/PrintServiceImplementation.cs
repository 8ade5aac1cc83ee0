/*
 * Renders a report template and its data into output files on a background task. With the OS
 * backend it hands each copy's PDF to MainActivity through a GenericPrintAdapter. With the Zebra
 * backend it reads each PNG page back into raw pixels and sends it to a Bluetooth printer. Render
 * is shared by preview, print and export; the PrintJob it returns lists the output files per copy
 * until its preview closes and deletes them. Progress messages report each stage.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Hjg.Pngcs;
using One.Core;
using BriraRa.Constants;
using BriraRa.Services;
using BriraRa.Zebra;
using LorleTec.Reports;
using LorleTec.Reports.Droid;
using LorleTec.Reports.Engine;

namespace BriraRa.Forms.Droid.Services
{
    /// <summary>
    /// Prints reports on the device. With the OS backend the report becomes a PDF that the device's
    /// print manager takes through GenericPrintAdapter; with the Zebra backend each page becomes an
    /// image of 8 dots per millimetre, sent to the first paired printer that answers as a CPCL
    /// graphic.
    /// </summary>
    public class PrintServiceImplementation : IPrintService
    {
        /// <summary>
        /// Also raised from inside the rendering task, so handlers may run off the main thread.
        /// </summary>
        public event EventHandler<MessageEventArgs> Progress;

        public IPrinterManager Manager { get; } = new BluetoothPrinterManager();

        public IStorage CreateDataStorage(DataSet ds, string rowsTableName)
        {
            return new DataSetStorage(ds, rowsTableName);
        }

        public async Task<PrintJob> Preview(PrintBackend backend, INavigation navigation, string templateFile, string displayName, IStorage storage, int copies = 1)
        {
            var job = await Render(backend, templateFile, storage, copies);
            // The device's print dialog is the preview of a PDF; Zebra pages wait for PrintPreviewPage.
            if (backend == PrintBackend.OS)
                PrintPdf(job, displayName);
            return job;
        }

        public Task Print(PrintBackend backend, PrintJob job)
        {
            if (backend == PrintBackend.OS)
            {
                PrintPdf(job, null);
                return Task.CompletedTask;
            }
            return PrintZebra(job);
        }

        public async Task<string> ExportToPdf(string templateFile, string displayName, IStorage storage, int copies)
        {
            var job = await Render(PrintBackend.OS, templateFile, storage, copies);
            // Each character that is not allowed in a file name becomes '_': on Android "Fattura
            // 1/2" gives "Fattura 1_2.pdf" in the temp folder.
            string file = Path.Combine(Path.GetTempPath(), string.Concat(displayName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".pdf");
            // Overwrite is on, so an earlier export with the same name is replaced; only the first
            // file of the first copy is taken.
            File.Move(job.GetOutputFiles(0)[0], file, true);
            return file;
        }

        private Task<PrintJob> Render(PrintBackend backend, string templateFile, IStorage storage, int copies)
        {
            return Task.Run(() =>
            {
                OnProgress("Preparazione stampa...");
                // The Zebra backend renders PNG pages; every other backend renders a PDF.
                PrintEngine engine = backend == PrintBackend.ZebraBluetooth ? new PngPrintEngineDroid() : (PrintEngine)new PdfPrintEngineDroid();
                engine.Report = new Report(templateFile);
                engine.Storage = storage;
                var job = engine.Print(new PrintOptions() { Copie = copies });
                // Deleting the files when the preview closes covers every copy the options asked
                // for.
                job.PreviewClosed += (s, e) =>
                {
                    for (int copy = 0; copy < job.PrintOptions.Copie; copy++)
                        foreach (string file in job.GetOutputFiles(copy))
                            File.Delete(file);
                };
                return job;
            });
        }

        private void PrintPdf(PrintJob job, string displayName)
        {
            // Math.Max makes a copy count of 0 still print once.
            for (int copy = 0; copy < Math.Max(1, job.PrintOptions.Copie); copy++)
            {
                string file = job.GetOutputFiles(copy)[0];
                MainActivity.Instance.PrintJob(displayName ?? Path.GetFileNameWithoutExtension(file), new GenericPrintAdapter(file), null);
            }
        }

        private async Task PrintZebra(PrintJob job)
        {
            OnProgress("Ricerca stampante...");
            // The first bonded device is taken without asking the user; an empty list ends in the
            // warning.
            var printer = (await Manager.DiscoverPrinters()).FirstOrDefault();
            if (printer == null)
                throw new WarningException("Nessuna stampante disponibile");

            // The nested usings dispose the printer before the spooler it writes through.
            using (var spooler = await Manager.CreateSpooler(printer))
            using (var zebraPrinter = new Printer(spooler))
            {
                for (int copy = 0; copy < Math.Max(1, job.PrintOptions.Copie); copy++)
                {
                    var pages = job.GetOutputFiles(copy);
                    for (int page = 0; page < pages.Length; page++)
                    {
                        OnProgress(string.Format("Stampa pagina {0} di {1}", page + 1, pages.Length));
                        var reader = new PngReader(File.OpenRead(pages[page]), pages[page]);
                        // The page is flattened row by row into one buffer: with 576 columns and 1
                        // channel, row 3 starts at byte 1728.
                        int width = reader.ImgInfo.Cols, height = reader.ImgInfo.Rows, channels = reader.ImgInfo.Channels;
                        var pixels = new byte[width * height * channels];
                        for (int row = 0; row < height; row++)
                            Array.Copy(reader.ReadRowByte(row).GetScanlineByte(), 0, pixels, row * width * channels, width * channels);
                        reader.End();
                        // Pages go out one at a time, and each is awaited before the next one is
                        // read.
                        await zebraPrinter.Print(height, await Utils.ImageToCompressedGraphic(width, height, channels, pixels));
                    }
                }
            }
        }

        private void OnProgress(string message)
        {
            Progress?.Invoke(this, new MessageEventArgs(message));
        }
    }
}
