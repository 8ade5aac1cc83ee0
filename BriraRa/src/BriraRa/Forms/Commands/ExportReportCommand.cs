/*
 * Exports a report as PDF. The template list is read once when the command is built, and the user
 * picks from an action sheet unless exactly one template exists. The template's path, relative to
 * the profile's resource folder, goes to the data callback, and the print service writes the file.
 * Without a print service the command throws a warning before asking anything.
 */
using One.Forms.Commands;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Writes to a PDF file the print template of the profile's resource folder that the user
    /// picks (the only one, when there is just one), and gives its path in the arguments.
    /// </summary>
    internal class ExportReportCommand : AsyncCommand<ExportReportArgs>
    {
        private Func<string, LorleTec.Reports.IStorage> prepareReportData;
        private string printTemplatePrefix;
        private string[] availableReports;

        public ExportReportCommand(string printTemplatePrefix, Func<string, LorleTec.Reports.IStorage> prepareReportData) : base()
        {
            this.printTemplatePrefix = printTemplatePrefix;
            this.prepareReportData = prepareReportData;
            // Read only here, so templates added later are not offered until a new command is
            // built.
            availableReports = PrintReportCommand.GetAvailableReports(printTemplatePrefix);
        }

        public override async Task Execute(ExportReportArgs parameter)
        {
            var printService = DependencyService.Get<BriraRa.Services.IPrintService>();
            if (printService == null)
                throw new One.Core.WarningException("Servizio di stampa non disponibile");

            string reportTemplate = availableReports.Length == 1 ? availableReports[0] : null;
            if (reportTemplate == null)
            {
                var names = PrintReportCommand.GetReportNames(availableReports, printTemplatePrefix);
                var action = await App.CurrentPage.DisplayActionSheet("Esporta", "Annulla", null, names);
                reportTemplate = PrintReportCommand.FindReport(availableReports, names, action);
            }
            if (reportTemplate == null)
                return;

            // Strips the resource folder prefix: with ResourceFilesPath "res/" and template
            // "res/ordine.rpt", the callback gets "ordine.rpt".
            var data = prepareReportData(reportTemplate.Substring(Application.Current.CurrentProfile.ResourceFilesPath.Length));
            var displayFilename = PrintReportCommand.GetDisplayFilename(reportTemplate);
            string file = await printService.ExportToPdf(reportTemplate, displayFilename, data, 1);
            // With a null argument the PDF is still written, but its path is not passed back.
            if (parameter != null)
                parameter.ExportedFilename = file;
        }
    }
}
