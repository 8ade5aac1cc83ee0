/*
 * Sends print jobs to a Spooler on a thread-pool task. Each job opens the spooler connection,
 * sends a header line carrying the page height, then the page body, then a PRINT line. The printer
 * owns its spooler and disposes it along with itself.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace BriraRa.Zebra
{
    public class Printer : IDisposable
    {
        /// <summary>
        /// Set on the first Dispose, so later calls do not dispose the spooler a second time.
        /// </summary>
        private bool disposed;
        private Spooler spooler;

        /// <summary>
        /// The printer takes ownership of the spooler: Dispose also disposes it.
        /// </summary>
        public Printer(Spooler spooler)
        {
            this.spooler = spooler;
        }

        public Task Print(int pageHeight, string page)
        {
            // ASCII encoding replaces any non-ASCII character with '?', so page text reaches the
            // printer unchanged only if it is plain ASCII.
            var data = Encoding.ASCII.GetBytes(page);

            return Print(pageHeight, data);
        }

        public Task Print(int pageHeight, byte[] page)
        {
            // Runs on the thread pool, so spooler exceptions fault the returned task instead of
            // throwing at the call site.
            return Task.Run(() =>
            {
                try
                {
                    // Open spooler connection
                    spooler.OpenConnection();

                    // Only the fourth field comes from the caller (pageHeight); the other fields
                    // are fixed.
                    string pageHeader = string.Format("! {0} {1} {2} {3} {4}\r\n", 12, 200, 200, pageHeight, 1);

                    spooler.SendData(pageHeader);
                    spooler.SendData(page);

                    // Sent last, after the body, to close the job that the header opened.
                    string pageFooter = "PRINT\r\n";

                    spooler.SendData(pageFooter);
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        public Task TestPage()
        {
            return Task.Run(() =>
            {
                try
                {
                    // Open spooler connection
                    spooler.OpenConnection();

                    // Uses a fixed height of 130 instead of a value from the caller.
                    string pageHeader = string.Format("! {0} {1} {2} {3} {4}\r\n", 0, 200, 200, 130, 1);

                    spooler.SendData(pageHeader);
                    spooler.SendData(string.Format("TEXT 5 0 20 10 Pagina di prova\r\n"));
                    // Stamps the local time as dd/MM/yy HH.mm.ss, so each test page can be told
                    // apart.
                    spooler.SendData(string.Format("TEXT 5 0 20 40 {0}\r\n", DateTime.Now.ToString("dd/MM/yy HH.mm.ss")));

                    string pageFooter = "PRINT\r\n";

                    spooler.SendData(pageFooter);
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                if (disposing)
                {
                    spooler.Dispose();
                }
            }
        }

        #endregion IDisposable Implementation
    }
}
