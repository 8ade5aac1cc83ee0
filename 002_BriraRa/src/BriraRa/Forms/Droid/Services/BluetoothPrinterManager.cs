// Stand-in for the Zebra printer's Bluetooth link (the device's paired printers and their serial port): the
// device has one paired Zebra printer, and what is sent to it is appended to the file zebra.prn of the
// device's Documents folder.
using System;
using System.IO;
using System.Threading.Tasks;
using BriraRa.Zebra;

namespace BriraRa.Forms.Droid.Services
{
    class BluetoothPrinterManager : PrinterManager
    {
        public override Task<PrinterInfo[]> DiscoverPrinters()
        {
            return Task.FromResult(new[] { new PrinterInfo("00:07:4D:00:00:01") { Description = "Zebra" } });
        }

        public override Task<Spooler> CreateSpooler(PrinterInfo printerId)
        {
            return Task.FromResult<Spooler>(new BluetoothSpooler(printerId));
        }
    }

    class BluetoothSpooler : Spooler
    {
        PrinterInfo printer;
        Stream stream;
        long sent;

        public BluetoothSpooler(PrinterInfo printer)
        {
            this.printer = printer;
        }

        public override void OpenConnection()
        {
            if (disposed)
                throw new ObjectDisposedException("BluetoothSpooler");
            string folder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
            Directory.CreateDirectory(folder);
            stream = stream ?? new FileStream(Path.Combine(folder, "zebra.prn"), FileMode.Append);
        }

        public override void SendData(byte[] buffer)
        {
            if (disposed)
                throw new ObjectDisposedException("BluetoothSpooler");
            stream.Write(buffer, 0, buffer.Length);
            sent += buffer.Length;
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed && stream != null)
            {
                stream.Dispose();
                Console.WriteLine($"[device] sent {sent} bytes to {printer} over Bluetooth");
            }
            base.Dispose(disposing);
        }
    }
}
