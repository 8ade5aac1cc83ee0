/*
 * Base for output engines that load a report template and print it in one or more copies.
 * Assigning Report immediately reads the template through the subclass's CreateReportStream. It
 * then passes the "setting" element to LoadProperties and the "design" element to the report
 * itself. Print resets the storage variables and makes that storage current in Shared for the
 * whole job. For each copy it reinitializes storage and report before the subclass's PrintReport
 * renders it.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Linq;

namespace LorleTec.Reports
{
    public abstract class PrintEngine
    {
        protected abstract TextReader CreateReportStream(Report report);
        protected abstract void PrintReport(Engine.PrintJobContext printJob);

        #region "Constructors"

        public PrintEngine()
        {

        }

        /// <summary>
        /// Report is assigned first, so the template loads from within this constructor, before
        /// Storage is set and before any subclass constructor body runs.
        /// </summary>
        public PrintEngine(Report report, IStorage storage)
        {
            Report = report;
            Storage = storage;
        }
        #endregion "Constructors"

        #region "Public Properties"

        protected Report report;
        public Report Report
        {
            get
            {
                return report;
            }
            set
            {
                report = value;
                LoadTemplate();
            }
        }

        protected IStorage storage;
        public IStorage Storage
        {
            get
            {
                return storage;
            }
            set
            {
                storage = value;
            }
        }

        protected virtual void LoadProperties(XElement node)
        {

        }

        /// <summary>
        /// Returns its input unchanged.
        /// </summary>
        protected int ToDIP(int value)
        {
            return value;
        }
        #endregion "Public Properties"

        #region "Private Methods"

        /// <summary>
        /// Only the first report, setting and design elements found are used, wherever they sit
        /// below the root. Reading errors and structural errors are wrapped separately, so the
        /// missing-node messages reach callers as the inner exception of the template-loading
        /// error.
        /// </summary>
        private void LoadTemplate()
        {
            XDocument doc;

            try
            {
                var stream = CreateReportStream(report);
                // The using statement disposes the reader returned by CreateReportStream once the
                // XML is parsed.
                using (var reader = stream)
                    doc = XDocument.Load(reader);
            }
            catch (Exception ex)
            {
                throw new Exception("Non è stato possibile leggere il file specificato. Controllare l'InnerException per maggiori informazioni", ex);
            }

            try
            {
                XElement rootNode =
                       (from i in doc.Descendants("report")
                        select i).FirstOrDefault();

                if (rootNode == null)
                {
                    throw new Exception("Sebbene il file specificato sia un documento XML valido, non è un file di configurazione valido. Nodo 'report' mancante.");
                }

                XElement node =
                      (from x in rootNode.Descendants("setting")
                       select x).FirstOrDefault();

                if (node == null)
                {
                    throw new Exception("Sebbene il file specificato sia un documento XML valido, non è un file di configurazione valido. Nodo 'setting' mancante.");
                }

                LoadProperties(node);

                node =
                      (from x in rootNode.Descendants("design")
                       select x).FirstOrDefault();

                if (node == null)
                {
                    throw new Exception("Sebbene il file specificato sia un documento XML valido, non è un file di configurazione valido. Nodo 'design' mancante.");
                }

                report.Load(node);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore caricamento template", ex);
            }

        }

        /// <summary>
        /// Requires Report and Storage to be set; zero or negative copies print once.
        /// </summary>
        public virtual Engine.PrintJob Print(Engine.PrintOptions options)
        {
            if (report is null)
            {
                throw new ArgumentException("Parametro classe report mancante");
            }

            var noc = options.Copie;
            if (noc <= 0)
                noc = 1;

            // NrCopie holds the copy count and is never reinitialized; NrCopia starts at 1 and is
            // set for each copy.
            storage.Variabiles.Clear();
            storage.Variabiles.Add("NrCopie", new ReportVariabile("NrCopie", ReportVariabile.InitializationTypes.Never, noc));
            storage.Variabiles.Add("NrCopia", new ReportVariabile("NrCopia", ReportVariabile.InitializationTypes.OnStartPrinting, 1));

            bool isFirstCopy = true;
            var job = new Engine.PrintJob()
            {
                PrintOptions = options
            };

            // The storage stays pushed for the whole job and is popped in the finally block even
            // when a copy fails.
            Shared.PushStorage(storage);
            try
            {
                var context = NewJobContext(job);

                // For 3 copies, CurrentCopy runs 0, 1, 2 while NrCopia shows 1, 2, 3; only the
                // first pass calls Reset with true.
                for (int copy = 0; copy < noc; copy++)
                {
                    context.CurrentCopy = copy;
                    storage.Reset(isFirstCopy);
                    report.RenderInitialize(storage);

                    ((ReportVariabile)storage.Variabiles["NrCopia"]).Value = copy + 1;

                    isFirstCopy = false;
                    PrintReport(context);
                };
            }
            finally
            {
                Shared.PopStorage();
            }

            return job;
        }

        /// <summary>
        /// Subclasses can override this to return their own context; the base version only links
        /// the job.
        /// </summary>
        protected virtual Engine.PrintJobContext NewJobContext(Engine.PrintJob job)
        {
            return new Engine.PrintJobContext()
            {
                PrintJob = job
            };
        }

        public Func<string, Font, TextSize> MeasureTextFunc { get; set; }
        #endregion "Private Methods"
    }
}
