/*
 * Lists the devices bonded to the Bluetooth adapter as printers, keyed by their hardware address,
 * and wraps a chosen one in a spooler that writes bytes over an RFCOMM socket. CreateSpooler finds
 * the device again by the address that DiscoverPrinters put in the PrinterInfo. The spooler then
 * needs OpenConnection before SendData, and Dispose closes the socket.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using BriraRa.Zebra;

namespace BriraRa.Forms.Droid.Services
{
    /// <summary>
    /// The printers paired with the device over Bluetooth; a spooler talks to one of them through the
    /// serial port profile.
    /// </summary>
    class BluetoothPrinterManager : PrinterManager
    {
        public override Task<PrinterInfo[]> DiscoverPrinters()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            // A missing or disabled adapter gives an empty list, not an error.
            if (adapter == null || !adapter.IsEnabled)
                return Task.FromResult(new PrinterInfo[0]);
            return Task.FromResult(adapter.BondedDevices.Select(d => new PrinterInfo(d.Address) { Description = d.Name }).ToArray());
        }

        public override Task<Spooler> CreateSpooler(PrinterInfo printerId)
        {
            // First throws when no bonded device has the address, for example after the printer
            // was unpaired.
            var device = BluetoothAdapter.DefaultAdapter.BondedDevices.First(d => d.Address == printerId.Id);
            return Task.FromResult<Spooler>(new BluetoothSpooler(device));
        }
    }

    class BluetoothSpooler : Spooler
    {
        static readonly Java.Util.UUID SerialPortProfile = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        BluetoothDevice device;
        BluetoothSocket socket;

        public BluetoothSpooler(BluetoothDevice device)
        {
            this.device = device;
        }

        public override void OpenConnection()
        {
            if (disposed)
                throw new ObjectDisposedException("BluetoothSpooler");
            // The socket is made and connected once; later calls reuse it.
            if (socket == null)
            {
                socket = device.CreateRfcommSocketToServiceRecord(SerialPortProfile);
                socket.Connect();
            }
        }

        public override void SendData(byte[] buffer)
        {
            if (disposed)
                throw new ObjectDisposedException("BluetoothSpooler");
            // The socket is null until OpenConnection has run, so that call must come first.
            socket.OutputStream.Write(buffer, 0, buffer.Length);
            socket.OutputStream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
                socket?.Close();
            base.Dispose(disposing);
        }
    }
}
