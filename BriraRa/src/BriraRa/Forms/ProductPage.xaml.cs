/*
 * Tabbed page bound to a product view model passed in by internal callers, with the private
 * constructor building the XAML before the binding context is set.
 */
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Views;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductPage : TabbedPage
    {
        ProductPageViewModel viewModel;

        private ProductPage()
        {
            InitializeComponent();            
            NavigationPage.SetBackButtonTitle(this, ("Informazioni Articolo"));            
        }

        internal ProductPage(ProductPageViewModel viewModel) : this()
        {
            // The chained assignment keeps the field and the bindings on the same view model
            // instance.
            BindingContext = this.viewModel = viewModel;            
        }
    }
}
