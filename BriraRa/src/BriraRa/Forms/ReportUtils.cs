/*
 * Prints a DataSet through the dependency-injected print service: the data and its details table
 * become report storage, which is previewed on the configured backend, and the resulting job is
 * returned. Only the ZebraBluetooth backend also gets a modal preview page, which closing pops.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using Xamarin.Forms;
using BriraRa.Constants;
using System.Net.Http;
using System.ComponentModel;
using BriraRa.Services;
using LorleTec.Reports.Engine;

namespace BriraRa.Forms
{
    class ReportUtils
    {


        public static async Task<PrintJob> PrintReport(INavigation navigation, string reportFilename, string displayFilename, DataSet ds, string detailsTableName)
        {

            IPrintService printService = DependencyService.Get<IPrintService>();
            // With no registered print service nothing can print, so the caller gets a
            // WarningException with an Italian message.
            if (printService == null)
            {
                throw new WarningException("Servizio di stampa non disponibile");
            }


            PrintBackend backend = Application.Current.Options.PrintBackend;
            PrintPreviewPage previewPage = null;

            LorleTec.Reports.IStorage dataStorage = printService.CreateDataStorage(ds, detailsTableName);

            LorleTec.Reports.Engine.PrintJob job = await printService.Preview(Application.Current.Options.PrintBackend, navigation, reportFilename, displayFilename, dataStorage, 1);

            if (backend == PrintBackend.ZebraBluetooth)
            {
                previewPage = new PrintPreviewPage(backend, printService, job);
                // Pops the modal without animation, undoing the single PushModalAsync below.
                previewPage.Close += async (s, pe) =>   // Register for control's event
                {
                    await navigation.PopModalAsync(false);
                };
            }

            if (previewPage != null)
                await navigation.PushModalAsync(new NavigationPage(previewPage));

            // Returns once the preview page is pushed, not when it closes.
            return job;
        }

    }
}
