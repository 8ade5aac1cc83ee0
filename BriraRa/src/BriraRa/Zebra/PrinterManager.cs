/*
 * Declares abstract base types for discovering printers and for spoolers, which are the transport
 * a Printer writes job bytes to. Subclasses supply discovery, spooler creation, opening the
 * connection and sending raw bytes. Spooler adds a string overload and a polling wait helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BriraRa.Zebra
{
    public abstract class PrinterManager : IPrinterManager
    {
        public abstract Task<PrinterInfo[]> DiscoverPrinters();
        public abstract Task<Spooler> CreateSpooler(PrinterInfo printerId);
    }

    public abstract class Spooler : ISpooler, IDisposable
    {
        protected bool disposed;
        public abstract void OpenConnection();
        public abstract void SendData(byte[] buffer);

        /// <summary>
        /// Checks testFunc, waits checkIntervalMs between checks, and throws TimeoutException when
        /// the polls run out while testFunc is still false. testFunc can be called up to pollsLeft
        /// + 1 times.
        /// </summary>
        protected void WaitFor(Func<bool> testFunc, int timeOut, int checkIntervalMs = 50)
        {
            // 1000 ms at 50 ms gives 20 polls; anything under one interval still gets 1 poll.
            var pollsLeft = Math.Max(1, timeOut / checkIntervalMs);

            // The event is never set, so each Wait simply blocks for the full interval.
            using (var wh = new ManualResetEventSlim(false))
            {
                while (!testFunc())
                {
                    if (pollsLeft == 0)
                        throw new TimeoutException();
                    wh.Wait(TimeSpan.FromMilliseconds(checkIntervalMs));
                    pollsLeft--;
                }
            }
        }

        /// <summary>
        /// Encodes the string as ASCII and passes it to the subclass's byte overload.
        /// </summary>
        public void SendData(string data)
        {
            SendData(System.Text.Encoding.ASCII.GetBytes(data));
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The base class only records that disposal happened; overrides can release their own
        /// resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        #endregion IDisposable Implementation
    }
}
