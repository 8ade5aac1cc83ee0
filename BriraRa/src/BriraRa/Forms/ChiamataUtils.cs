/*
 * Produces print output for a Chiamata. The report template is looked up in the current profile's
 * resource folder, and report data comes from ChiamateRepository.GetReportData. The result is
 * either sent to ReportUtils.PrintReport or exported to a PDF through the platform IPrintService.
 * Print with only a call first loads its linked Documento, when one exists, and forwards to the
 * overload that takes it. Export shows an ActivityPage popup whose message follows the service's
 * Progress events, and the popup is dismissed once the export finishes or fails.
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
    class ChiamataUtils
    {
        public static string GetFilename(Chiamata chiamata)
        {
            // For example, Nr 7 gives "Chiamata Nr 7 del " followed by the date as dd-MM-yy. The
            // same string is used as the print title and as the export file name.
            return String.Format("Chiamata Nr {0} del {1:dd-MM-yy}", chiamata.Key.Nr, chiamata.Data);
        }
        public static bool CanPrintDocument()
        {
            IPrintService printService = DependencyService.Get<IPrintService>();

            // A print service must be registered and a template path must resolve.
            return printService != null && !string.IsNullOrEmpty(GetReportFile());
        }
        public static string GetReportFile()
        {
            var files = new string[] { string.Format("chiam_template.xml") };
            string reportFile = null;

            foreach (string file in files)
            {
                // Candidates are resolved against the active profile's resource folder, and the
                // first one that exists wins.
                var fullName = System.IO.Path.Combine(Application.Current.CurrentProfile.ResourceFilesPath, file);

                if (System.IO.File.Exists(fullName))
                {
                    reportFile = fullName;
                    break;
                }
            }

            if (reportFile == null)
            {
                // When no candidate file is present, the caller gets a warning instead of a null
                // path.
                throw new WarningException("Nessun report di stampa installato");
            }

            return reportFile;
        }
        public static async Task Print(INavigation navigation, Chiamata chiamata)
        {
            Documento doc = null;
            // A missing link, or a link to a document that does not exist, leaves doc null, so the
            // report is built from the call alone.
            if (chiamata.Doc?.Exists ?? false)
            {
                var docRepos = new Repositories.DocumentiRepository(Application.Current.One);
                doc = docRepos.Read(chiamata.Doc.Key);
            }


            await Print(navigation, chiamata, doc);
        }
        public static async Task Print(INavigation navigation, Chiamata chiamata, Documento doc)
        {
            var repos = new Repositories.ChiamateRepository(Application.Current.One);
            var data = repos.GetReportData(chiamata, doc);
            string reportFile = GetReportFile();
            string title = GetFilename(chiamata);
            await ReportUtils.PrintReport(navigation, reportFile, title, data, "DocRig");
        }
        public static async Task<string> ExportDocument(INavigation navigation, Chiamata chiamata, Documento doc)
        {
            IPrintService printService = DependencyService.Get<IPrintService>();

            if (printService == null)
            {
                throw new WarningException("Servizio di stampa non disponibile");
            }

            // The template is resolved before the popup opens, so a missing template fails without
            // showing the popup.
            string reportFile = GetReportFile();

            var popup = new ActivityPage("Preparazione stampa...");

            printService.Progress += (s, me) => { popup.Message = me.Message; };

            var task = App.CurrentPage.Navigation.ShowPopupAsync(popup);

            try
            {
                var repos = new Repositories.ChiamateRepository(Application.Current.One);
                var data = repos.GetReportData(chiamata, doc);

                IStorage storage = printService.CreateDataStorage(data, "Chiamate");

                var viewer = Application.Current.Options.PrintBackend;

                return await printService.ExportToPdf(reportFile, GetFilename(chiamata), storage, 1);
            }
            finally
            {
                // This runs on success and on failure alike, so the popup never stays open.
                popup.Dismiss(null);
            }
        }
    }
}
