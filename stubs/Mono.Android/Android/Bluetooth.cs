// Stand-in for Mono.Android's Android.Bluetooth and Java.Util.UUID: the device has one paired Zebra printer;
// what is written to its serial (RFCOMM) socket is appended to the file bluetooth/<address>.prn of the data
// folder, and closing the socket says how many bytes the printer got.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices { get; } = new[] { new BluetoothDevice("AC:3F:A4:52:0E:17", "XXZEB1234567") };
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        FileStream stream;
        long start;

        internal BluetoothSocket(BluetoothDevice device)
        {
            this.device = device;
        }

        public Stream OutputStream => stream ?? throw new Java.IO.IOException("socket not connected");

        public void Connect()
        {
            string folder = Path.Combine(Android.App.Application.DataFolder, "bluetooth");
            Directory.CreateDirectory(folder);
            stream = new FileStream(Path.Combine(folder, device.Address.Replace(':', '-') + ".prn"), FileMode.Append);
            start = stream.Position;
        }

        public void Close()
        {
            if (stream == null)
                return;
            Console.WriteLine($"[device] {device.Name} ({device.Address}) got {stream.Position - start} bytes");
            stream.Dispose();
            stream = null;
        }
    }
}

namespace Java.Util
{
    /// <summary>A service's UUID; the device's one printer takes any serial connection, so nothing reads it.</summary>
    public sealed class UUID : Java.Lang.Object
    {
        UUID() { }

        public static UUID FromString(string name) => new UUID();
    }
}
