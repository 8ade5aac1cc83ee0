// Replacement for the company's sync server, which is not in the tree: it listens on 127.0.0.1 only and
// answers the app's sync client (see Server.cs). It also stands in for the licence server, which always
// refuses: sync-open says licensed false with no modules.
//   dotnet run --project stubs/SyncServer -- PORT [DATA_FOLDER]
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace SyncServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SyncServer PORT [DATA_FOLDER]");
                return 2;
            }
            // The company is an Italian one, as its devices: numbers in the replies are written as they read them.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("it-IT");
            string folder = args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "syncserver-data");
            using (var server = new Server(folder))
            {
                server.Start(port);
                Console.WriteLine("SyncServer on 127.0.0.1:{0}, data in {1}", server.Port, folder);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
