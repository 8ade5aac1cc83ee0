/*
 * Shows a document's totals, hiding one table section by an application option before binding the
 * view model.
 */
using BriraRa.Forms.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTotalsPage : ContentPage
    {
        public DocumentTotalsPage(DocumentViewModel viewModel)
        {
            // Must run first, since it creates tableTotals and sectionProvv.
            InitializeComponent();

            // Only the exact string "0" removes the section.
            if(Application.Current.Options.GestProvv == "0")
                tableTotals.Root.Remove(sectionProvv);

            BindingContext = viewModel;
        }     
    }
}
