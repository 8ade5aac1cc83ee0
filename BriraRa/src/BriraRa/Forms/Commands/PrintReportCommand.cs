/*
 * Lists the XML print templates whose names start with a prefix in the profile's resource folder,
 * lets the user pick one, builds its data and hands it to the platform print service for preview.
 * The template list and whether a print service exists are both read once in the constructor and
 * gate CanExecute. Execute runs on a worker thread and blocks it while the action sheet and the
 * preview run on the main thread, joined through TaskCompletionSource objects. Any error along the
 * way is reported through the message service, not thrown to the caller.
 */
using One.Forms.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{ 
 
    internal class PrintReportCommand : AsyncCommand<object>
    {
        /// <summary>
        /// Called with the template path made relative to the resource folder; the storage it
        /// returns is what the preview renders.
        /// </summary>
        private Func<string, LorleTec.Reports.IStorage> prepareReportData;
        private string printTemplatePrefix;
        private string[] availableReports;
        /// <summary>
        /// Captured once at construction, so a print service registered later is not seen by this
        /// command.
        /// </summary>
        private bool deviceCanPrint;

        public PrintReportCommand(string printTemplateRefix, Func<string, LorleTec.Reports.IStorage> prepareReportData) : base()
        {
            this.printTemplatePrefix = printTemplateRefix;
            this.prepareReportData = prepareReportData;
            deviceCanPrint = Xamarin.Forms.DependencyService.Get<BriraRa.Services.IPrintService>() != null;
            // Computed once, so templates added to the folder afterwards appear only in a new
            // command.
            availableReports = GetAvailableReports(printTemplatePrefix);
        }

        internal static string[] GetAvailableReports(string printTemplatePrefix)
        {
            List<string> list = new List<string>();
            // A missing resource folder yields an empty list, which makes CanExecute false.
            if (System.IO.Directory.Exists(Application.Current.CurrentProfile.ResourceFilesPath))
                foreach (string path in System.IO.Directory.GetFiles(Application.Current.CurrentProfile.ResourceFilesPath, printTemplatePrefix + "*.xml"))
                    list.Add(path);
            return list.ToArray();
        }

        /// <summary>
        /// The names the templates are offered under: the file name without the prefix.
        /// </summary>
        internal static string[] GetReportNames(string[] availableReports, string printTemplatePrefix)
        {
            string[] buttons = new string[availableReports.Length];
            for (int i = 0; i < availableReports.Length; i++)
                buttons[i] = System.IO.Path.GetFileNameWithoutExtension(availableReports[i]).Substring(printTemplatePrefix.Length);
            return buttons;
        }

        /// <summary>
        /// The template offered under the button chosen; null when the answer matches no button.
        /// </summary>
        internal static string FindReport(string[] availableReports, string[] buttons, string action)
        {
            // Buttons and templates are parallel arrays from GetReportNames, so index i of one
            // matches index i of the other; the cancel text or a dismissed sheet matches nothing
            // and yields null.
            for (int i = 0; i < availableReports.Length; i++)
                if (buttons[i] == action)
                    return availableReports[i];
            return null;
        }

        /// <summary>
        /// Keeps only the text after the last underscore of the template's name, for example
        /// "Ord_A_Copia" becomes "Copia", and adds today's date.
        /// </summary>
        internal static string GetDisplayFilename(string reportTemplate)
        {
            var displayFilename = Path.GetFileNameWithoutExtension(reportTemplate);
            // Each pass keeps only what follows the first underscore, "A_B_C" to "B_C" to "C"; a
            // name without underscores stays whole.
            for (; displayFilename.IndexOf('_') > -1; displayFilename = displayFilename.Split(new[] { '_' }, 2)[1]) ;
            return displayFilename + " del " + DateTime.Now.ToString("dd-MM-yy");
        }

        public override bool CanExecute(object parameter)
        {
            // The null check on availableReports makes a missing list count as no templates.
            return deviceCanPrint && base.CanExecute(parameter) && availableReports?.Length > 0;
        }

        /// <summary>
        /// Blocks the calling thread until the preview finishes on the main thread; a failure there
        /// is stored in the completion source and resurfaces from Result wrapped in an
        /// AggregateException.
        /// </summary>
        private bool PrintReport(Xamarin.Forms.INavigation navigation, BriraRa.Services.IPrintService printService, string reportTemplate, string displayFilename, LorleTec.Reports.IStorage data)
        {
            var tsc = new TaskCompletionSource<bool>();       
            Application.Current.InvokeOnMainThread(async () =>
            {
                try
                {
                    PrintPreviewPage previewPage=null;
                    var backend = Application.Current.Options.PrintBackend ;
                    var pj = await printService.Preview(Application.Current.Options.PrintBackend , navigation, reportTemplate, displayFilename, data);
                    // Only the Zebra Bluetooth backend gets an extra modal preview page; its Close
                    // event pops that modal without animation.
                    if (backend == Constants.PrintBackend.ZebraBluetooth)
                    {
                        previewPage = new PrintPreviewPage(backend, printService, pj);
                        previewPage.Close += async (s, pe) => { await navigation.PopModalAsync(false); };
                    }

                    if (previewPage!=null)
                        await navigation.PushModalAsync(new NavigationPage(previewPage));
                    
                    tsc.SetResult(true);
                }
                catch (Exception e)
                {
                    tsc.SetException(e);
                }
            });
            return tsc.Task.Result;

        }

        public override Task Execute(object parameter)
        {
            // Runs on a worker so the blocking Result calls below wait on the main thread without
            // freezing it.
            return Task.Run(() =>
            {
                try
                {
                    string reportTemplate = null;
                    // Se c'è solo un report scegliamo quello... altrimenti chiediamo
                    if (availableReports.Length == 1)
                    {

                        reportTemplate = availableReports[0];
                    }
                    else
                    {
                        string[] buttons = GetReportNames(availableReports, printTemplatePrefix);
                        var tsc = new TaskCompletionSource<string>();
                        Application.Current.InvokeOnMainThread(async () =>
                        {
                            try
                            {
                                var action = await App.CurrentPage.DisplayActionSheet("Stampa", "Annulla", null, buttons);
                                tsc.SetResult(action);
                            }
                            catch (Exception exc)
                            {
                                tsc.SetException(exc);
                            }
                        });
                        // Waits for the user's choice; a cancelled sheet gives a null template, so
                        // nothing is printed.
                        reportTemplate = FindReport(availableReports, buttons, tsc.Task.Result);
                    }
                    if (reportTemplate != null)
                    {
                        var printService = Xamarin.Forms.DependencyService.Get<BriraRa.Services.IPrintService>();
                        // Checked again because the service is looked up anew here, not taken from
                        // the constructor's check.
                        if (printService == null)
                            throw new One.Core.WarningException("Servizio di stampa non disponibile");

                        // Strips the resource folder path so the data callback receives the
                        // template path relative to it.
                        var data = prepareReportData(reportTemplate.Substring(Application.Current.CurrentProfile.ResourceFilesPath.Length));
                        var displayFilename = GetDisplayFilename(reportTemplate);

                        PrintReport(App.CurrentPage.Navigation, printService, reportTemplate, displayFilename, data);
                    }
                }
                catch (Exception exc)
                {
                    // The message service is optional; without one the error is dropped silently.
                    Xamarin.Forms.DependencyService.Get<One.Core.Services.IMessageService>()?.Error(this, new One.Core.ErrorMessage(exc));
                }
            });
        }
    }
}
