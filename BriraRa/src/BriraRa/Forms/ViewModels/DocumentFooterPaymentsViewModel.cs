/*
 * Holds what a document's payments footer works with: the navigation, the parent DocumentViewModel
 * and a ScadenSummaryViewModel. Its IsInit flag starts false and is only changed from outside.
 */
using One.ViewModels;
using BriraRa.ViewModels;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    public class DocumentFooterPaymentsViewModel : ViewModel
    {
        private INavigation navigation;
        public DocumentViewModel DocViewModel { get; set; }
        public ScadenSummaryViewModel ScadenSummaryViewModel { get; set; }
        public bool IsInit {  get; set; }

        public DocumentFooterPaymentsViewModel(INavigation navigation, DocumentViewModel docViewModel, ScadenSummaryViewModel scadenSummaryViewModel)
        {
            this.IsInit = false;
            this.navigation = navigation;
            this.DocViewModel = docViewModel;
            this.ScadenSummaryViewModel = scadenSummaryViewModel;
        }

    }
}
