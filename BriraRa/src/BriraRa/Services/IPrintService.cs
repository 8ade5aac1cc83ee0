using System;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;
using BriraRa.Constants;
using BriraRa.Zebra;
using LorleTec.Reports;
using LorleTec.Reports.Engine;

namespace BriraRa.Services
{
    /// <summary>
    /// Prints report templates over the app's data; the platform registers it with the
    /// DependencyService.
    /// </summary>
    public interface IPrintService
    {
        /// <summary>
        /// Messages to show while a job is prepared or sent.
        /// </summary>
        event EventHandler<One.Core.MessageEventArgs> Progress;

        /// <summary>
        /// The Zebra printers of the device.
        /// </summary>
        IPrinterManager Manager { get; }

        IStorage CreateDataStorage(DataSet ds, string rowsTableName);

        /// <summary>
        /// Lays the template out over the storage and shows it: the device's print system takes
        /// the PDF at once; for a Zebra printer the page images wait for Print.
        /// </summary>
        Task<PrintJob> Preview(PrintBackend backend, INavigation navigation, string templateFile, string displayName, IStorage storage, int copies = 1);

        Task Print(PrintBackend backend, PrintJob job);

        /// <summary>
        /// Writes the report to a PDF file named after displayName and returns its path.
        /// </summary>
        Task<string> ExportToPdf(string templateFile, string displayName, IStorage storage, int copies);
    }
}
