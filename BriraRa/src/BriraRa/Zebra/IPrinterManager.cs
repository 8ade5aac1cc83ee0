using System.Threading.Tasks;

namespace BriraRa.Zebra
{
    /// <summary>
    /// Finds the printers the device can reach and opens a spooler to one of them.
    /// </summary>
    public interface IPrinterManager
    {
        Task<PrinterInfo[]> DiscoverPrinters();
        Task<Spooler> CreateSpooler(PrinterInfo printerId);
    }
}
