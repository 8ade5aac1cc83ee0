/*
 * Shows and edits a document's payment footer. The public constructor builds the summary and
 * footer view models and recalculates the document totals. On first appearing, the page loads the
 * summary, binds the view model and fills the payment entry from ImpPag. Only after that does it
 * subscribe to edits, which write parsed amounts back to ImpPag. The settle button copies the
 * amount due into ImpPag.
 */
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using static BriraRa.Core.StringExtensions;
using System.Threading.Tasks;
using BriraRa.ViewModels;
using BriraRa.Constants;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentFooterPaymentsPage : ContentPage
    {
        /// <summary>
        /// Set only by the public constructor; the handlers below dereference it.
        /// </summary>
        private DocumentFooterPaymentsViewModel footerViewModel;

        private DocumentFooterPaymentsPage()
        {
            InitializeComponent();
            Appearing += DocumentFooterPage_Appearing;
        }

        private async void DocumentFooterPage_Appearing(object sender, EventArgs e)
        {
            try
            {
                // Unsubscribing first keeps the load from running again on later appearances.
                Appearing -= DocumentFooterPage_Appearing;
                await footerViewModel.ScadenSummaryViewModel.Read();

                BindingContext = footerViewModel;
                this.entryInc.Text = footerViewModel.DocViewModel.Doc.ImpPag != 0 ? footerViewModel.DocViewModel.Doc.ImpPag.ToString() : "";
                // Subscribed after the initial fill, so setting Text above does not write back
                // into ImpPag.
                this.entryInc.TextChanged += EntryInc_TextChanged;
                this.entryInc.IsEnabled = buttonIncSalda.IsEnabled = Application.Current.CanEmitPayments;
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        public DocumentFooterPaymentsPage(DocumentViewModel viewModel):this()
        {
            var summary = new ScadenSummaryViewModel(viewModel);
            footerViewModel = new DocumentFooterPaymentsViewModel(Navigation, viewModel, summary);
            footerViewModel.DocViewModel.Doc.RicalcolaTotali();
        }

        private void EntryInc_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Only focused edits change ImpPag, so code that sets Text without focus, such as the
            // settle button, is not parsed back.
            if (entry.IsFocused)
                if (String.IsNullOrEmpty(entry.Text))
                {
                    footerViewModel.DocViewModel.Doc.ImpPag = 0;
                    entry.Placeholder = "0";
                }
                else
                {
                    entry.Text.SmartParseDecimal(out decimal parsedDecimal);
                    footerViewModel.DocViewModel.Doc.ImpPag = parsedDecimal;
                }

        }

        public async Task ShowScadenDetailPage()
        {
            try
            {
                // Polls every 500 ms until the summary view is bound, which follows the page
                // binding set on appearing.
                while(scadenSummaryView.BindingContext == null)
                    await Task.Delay(500);

                await scadenSummaryView.ShowScadenList(ScadenType.Tutte);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private void ButtonIncSaldo_Clicked(object sender, EventArgs e)
        {
            // Assigns ImpPag directly, so the entry text is just display here.
            this.footerViewModel.DocViewModel.Doc.ImpPag = footerViewModel.DocViewModel.Doc.TotDocDaPag;
            this.entryInc.Text = footerViewModel.DocViewModel.Doc.ImpPag != 0 ? footerViewModel.DocViewModel.Doc.ImpPag.ToString() : "";
        }
    }
}
