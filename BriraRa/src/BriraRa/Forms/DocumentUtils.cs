/*
 * Prints, exports and e-mails documents using report templates chosen by document type and series
 * from the current profile's resource folder. The key-based overloads read the document through
 * DocumentiRepository and pass that same repository on, so report data is built with the instance
 * that loaded it. Printing goes through ReportUtils.PrintReport. Exporting renders a PDF via the
 * platform IPrintService while an ActivityPage popup shows progress. E-mailing exports first,
 * attaches that PDF to a message for the document's customer, then deletes the file.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

using LorleTec.Reports;
using LorleTec.Reports.Engine;

using One.Core;
using One.Forms;

using BriraRa.Entities;
using BriraRa.Forms;
using BriraRa.Services;

namespace BriraRa.Forms
{
    class DocumentUtils
    {
        public static bool CanPrintDocument(DocTesKey docKey)
        {
            IPrintService printService = DependencyService.Get<IPrintService>();

            // The service must be registered and a template must resolve for the document's type
            // and series.
            return printService != null && !string.IsNullOrEmpty(GetReportFile(docKey));
        }
        public static string GetReportFile(DocTesKey docKey)
        {
            // Candidates go from most specific to least. For Tipo "FT" and Serie "A" the order is
            // doc_Documento_FT_A.xml, doc_Documento_FT.xml, doc_Documento.xml, then template.xml.
            var files = new string[] { string.Format("doc_Documento_{0}_{1}.xml", docKey.Tipo, docKey.Serie), string.Format("doc_Documento_{0}.xml", docKey.Tipo), "doc_Documento.xml", "template.xml" };
            string reportFile = null;

            foreach (string file in files)
            {
                var fullName = System.IO.Path.Combine(Application.Current.CurrentProfile.ResourceFilesPath, file);

                if (System.IO.File.Exists(fullName))
                {
                    reportFile = fullName;
                    break;
                }
            }

            if (reportFile == null)
            {
                // This is raised when none of the four candidates exists.
                throw new WarningException("Nessun report di stampa installato");
            }

            return reportFile;
        }
        public static async Task PrintDocument(INavigation navigation, DocTesKey docKey)
        {
            var dbRepos = new Repositories.DocumentiRepository(Application.Current.One);
            var doc = dbRepos.Read(docKey);

            await PrintDocument(navigation, doc, dbRepos);
        }
        public static async Task<PrintJob> PrintDocument(INavigation navigation, Documento doc, Repositories.DocumentiRepository docRepos = null)
        {
            PrintJob job = null;

            // The caller's repository is reused when given, such as the one that just read the
            // document.
            var repos = docRepos ?? new Repositories.DocumentiRepository(Application.Current.One);
            var data = repos.GetReportData(doc);

            // Null report data means there is nothing to print, so the user is told and null is
            // returned instead of a job.
            if (data != null)
            {
                string reportFile = GetReportFile(doc.Key);
                // Serie is appended with a dash only when it is set. Nr 12 with Serie "B" gives
                // "Doc. 12-B del " plus the date as dd-MM-yy, and an empty Serie gives "Doc. 12
                // del " plus the date.
                string title = String.Format("Doc. {0}{1} del {2}", doc.Key.Nr, String.IsNullOrEmpty(doc.Key.Serie) ? "" : "-" + doc.Key.Serie, doc.Data.ToString("dd-MM-yy"));

                job = await ReportUtils.PrintReport(navigation, reportFile, title, data, "DocRig");
            }
            else
            {
                Application.Current.Messages.Info("Documento vuoto.");
            }

            return job;
        }
        public static async Task ExportDocument(INavigation navigation, DocTesKey docKey)
        {
            var dbRepos = new Repositories.DocumentiRepository(Application.Current.One);
            var doc = dbRepos.Read(docKey);

            await ExportDocument(navigation, doc, dbRepos);
        }
        public static async Task<string> ExportDocument(INavigation navigation, Documento doc, Repositories.DocumentiRepository docRepos = null)
        {
            IPrintService printService = DependencyService.Get<IPrintService>();

            if (printService == null)
            {
                throw new WarningException("Servizio di stampa non disponibile");
            }

            // The template is resolved before the popup opens, so a missing template throws
            // without showing the popup.
            string reportFile = GetReportFile(doc.Key);

            var popup = new ActivityPage("Preparazione stampa...");

            printService.Progress += (s, me) => { popup.Message = me.Message; };

            var task = App.CurrentPage.Navigation.ShowPopupAsync(popup);

            try
            {
                var repos = docRepos ?? new Repositories.DocumentiRepository(Application.Current.One);
                var data = repos.GetReportData(doc);

                {
                    // Rows are stored under "DocRig", the same data name that PrintDocument passes
                    // to PrintReport.
                    IStorage storage = printService.CreateDataStorage(data, "DocRig");

                    var viewer = Application.Current.Options.PrintBackend;

                    string title = String.Format("Doc. {0}{1} del {2}", doc.Key.Nr, String.IsNullOrEmpty(doc.Key.Serie) ? "" : "-" + doc.Key.Serie, doc.Data.ToString("dd-MM-yy"));

                    // This returns the path of the generated PDF, which SendDocumentEmail later
                    // attaches and deletes.
                    var ret = await printService.ExportToPdf(reportFile, title, storage, 1);
                    // The popup is dismissed here on success. On failure it is dismissed in the
                    // catch block, where the exception is rethrown unchanged.
                    popup.Dismiss(null);
                    return ret;
                }
            }
            catch (Exception)
            {
                popup.Dismiss(null);
                throw;
            }
        }
        /// <summary>
        /// Mails the document to its customer as a PDF attachment named from the type description,
        /// number, series and date as dd-MM-yy; the exported PDF is temporary and removed whether or
        /// not sending succeeded.
        /// </summary>
        public static async Task SendDocumentEmail(INavigation navigation, Documento doc, Repositories.DocumentiRepository docRepos = null)
        {
            var fileName = await ExportDocument(navigation, doc, docRepos);
            try
            {
                // The subject and body templates from the options get their tags replaced with
                // this document's values.
                var subject = StandardStringTagsProvider.ReplaceEmailTags(Application.Current.Options.DocEmailSubject, doc);
                var body = StandardStringTagsProvider.ReplaceEmailTags(Application.Current.Options.DocEmailBody, doc);
                var name = string.Format("{0} {1}-{2} del {3:dd-MM-yy}.pdf", doc.TbDocTipo.Des, doc.Key.Nr, doc.Key.Serie, doc.Data);
                // The recipient is the customer's e-mail address, and the configured Cc address is
                // copied.
                await One.Forms.Net.Email.SendMessage(doc.Anag.Email, Application.Current.Options.EmailCc, null, subject, body, One.Forms.Net.Email.Attachment.From(fileName, "application/pdf", name));
            }
            finally
            {
                // The null guard keeps File.Exists from receiving null when the export returned no
                // path.
                if (System.IO.File.Exists(fileName ?? ""))
                    System.IO.File.Delete(fileName);
            }
        }
    }
}
