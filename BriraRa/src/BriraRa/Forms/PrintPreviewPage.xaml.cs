/*
 * Shows a page-by-page image preview of a print job's output files and lets the user print them.
 * The constructor stores the job, adds a print toolbar button, shows the first page and applies
 * the zoom mode chosen in the picker. Navigation buttons move currentPage within the list returned
 * by job.GetOutputFiles(0). UpdatePreview then refreshes the image, the page label and which
 * controls are enabled. Closing, from the close button or after printing, notifies the job and
 * raises Close.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using BriraRa.Constants;
using LorleTec.Reports.Engine;
using Xamarin.CommunityToolkit.Extensions;
using One.Core;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintPreviewPage : ContentPage
    {
        public event EventHandler Close;

        /// <summary>
        /// Every page count and file path is read from this job's GetOutputFiles(0), so the public
        /// constructor needs a non-null job.
        /// </summary>
        PrintJob job;
        /// <summary>
        /// Zero-based index into the output files, starting at 0.
        /// </summary>
        int currentPage;

        /// <summary>
        /// Only builds the XAML controls; the public constructor chains here so the controls exist
        /// before it touches them.
        /// </summary>
        private PrintPreviewPage()
        {
            InitializeComponent();
        }

        public PrintPreviewPage(PrintBackend printBackend, BriraRa.Services.IPrintService service, PrintJob job) : this()
        {
            this.job = job;

            ToolbarItem btStampa = new ToolbarItem() { Text = "Stampa" };
            btStampa.Clicked += async (s, e) => {
                try
                {
                    var activityPage = new One.Forms.ActivityPage("Stampa in corso...");
                    App.CurrentPage.Navigation.ShowPopupAsync(activityPage);

                    // mostra messaggio stampando con percentuale data da service Progress
                    EventHandler<MessageEventArgs> progress = (es, ee) => { activityPage.Message = ee.Message; };
                    // The handler is attached just around each print and removed in finally, so
                    // reprints never stack duplicate handlers, even when Print throws.
                    service.Progress += progress;
                    try
                    {
                        await service.Print(printBackend, job);
                    }
                    finally
                    {
                        service.Progress -= progress;
                        activityPage.Dismiss();
                    }  
                    // Each "Ristampa" answer repeats the same popup, print and unsubscribe
                    // sequence; "Chiudi" ends the loop and closes the preview. A failing print
                    // skips OnClose and reports the error instead.
                    while(await Application.Current.Messages.Query("Ristampare?", "Ristampa", "Chiudi", () => { }))
                    {
                        App.CurrentPage.Navigation.ShowPopupAsync(activityPage);
                        service.Progress += progress;
                        try
                        {
                            await service.Print(printBackend, job);
                        }
                        finally
                        {
                            service.Progress -= progress;
                            activityPage.Dismiss();
                        }  
                    }
                    OnClose();
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            };
            ToolbarItems.Insert(0, btStampa);

            // currentPage is still 0 here, so the first output file is shown.
            UpdatePreview(currentPage);

            pickerChangeZoomMode.SelectedIndex = 0;
            UpdateZoomMode(pickerChangeZoomMode.SelectedIndex);
            // The zoom sizes depend on the scroll view's measured size, which is not final at
            // construction, so they are recomputed on every resize.
            scrollImageView.SizeChanged += (s, e) => UpdateZoomMode(pickerChangeZoomMode.SelectedIndex);
        }

        void OnClose()
        {
            // The null-conditional call lets closing proceed even without a job.
            job?.NotifyPreviewClosed();
            Close?.Invoke(this, EventArgs.Empty);
        }

        void OnCloseButton_Clicked(object sender, EventArgs e)
        {
            OnClose();
        }

        void OnButtonFit_Clicked(object sender, EventArgs e)
        {

        }

        void OnButtonLeft_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (currentPage > 0)
                {
                    currentPage--;
                }
                UpdatePreview(currentPage);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        void OnButtonRight_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Stops at the last index; with 3 files, currentPage never goes past 2.
                if (currentPage < job.GetOutputFiles(0).Length - 1)
                {
                    currentPage++;    
                }
                UpdatePreview(currentPage);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        void UpdatePreview(int page)
        {
            // An out-of-range page keeps the previous image, yet the label still updates; with no
            // files it reads "Page 1 / 0".
            if (page >= 0 && page < job.GetOutputFiles(0).Length)
            {
                var filePath = job.GetOutputFiles(0)[page];
                imagePagePreview.Source = ImageSource.FromFile(filePath);
            }
            labelInfo.Text = $"Page {page + 1} / {job.GetOutputFiles(0).Length}";
            buttonLeft.IsEnabled = page > 0;
            buttonRight.IsEnabled = page < job.GetOutputFiles(0).Length - 1;

            // The picker and label are disabled when the job produced no output files.
            pickerChangeZoomMode.IsEnabled = labelInfo.IsEnabled = job.GetOutputFiles(0).Length > 0;
        }

        void pickerChangeZoomMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateZoomMode(pickerChangeZoomMode.SelectedIndex);
        }

        /// <summary>
        /// Mode 1 sizes the image to the scroll view's area inside its padding and scrolls
        /// vertically. Mode 2 sets both size requests to -1, so the image uses its natural size and
        /// scrolls both ways. Any other index sets only the width and scrolls vertically.
        /// </summary>
        void UpdateZoomMode(int zoomMode)
        {
            switch (zoomMode)
            {
                case 1:
                    imagePagePreview.WidthRequest = (scrollImageView.Width) - (scrollImageView.Padding.Left) - (scrollImageView.Padding.Right);
                    imagePagePreview.HeightRequest = (scrollImageView.Height) - (scrollImageView.Padding.Top) - (scrollImageView.Padding.Bottom);
                    scrollImageView.Orientation = ScrollOrientation.Vertical;
                    break;
                case 2:
                    imagePagePreview.HeightRequest = -1;
                    imagePagePreview.WidthRequest = -1;
                    scrollImageView.Orientation = ScrollOrientation.Both;
                    break;
                default:
                    imagePagePreview.WidthRequest = (scrollImageView.Width) - (scrollImageView.Padding.Top) - (scrollImageView.Padding.Bottom);                    
                    imagePagePreview.HeightRequest = -1;
                    scrollImageView.Orientation = ScrollOrientation.Vertical;
                    break;
            }
        }
    }
}
