/*
 * Builds a XAML page bound to an AttrezzaturaBrowserPageViewModel. Callers outside the class must
 * use the static factory, which calls the private constructor and sets the page icon.
 */
using One.Forms;
using BriraRa.Core;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using One.Forms.Views;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttrezzaturaBrowserPage : ContentPage
    {
        AttrezzaturaBrowserPageViewModel viewModel;
        AttrezzaturaBrowserPage()
        {
            InitializeComponent();
        }
        public static Page CreateSelectAttrezzaturaPage(INavigation navigation, AttrezzaturaBrowserPageViewModel viewModel)
        {
            return new AttrezzaturaBrowserPage(viewModel)
            {
                IconImageSource = "AttrezzaturaBrowserPage.png",
            };
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent before the binding context is assigned.
        /// </summary>
        AttrezzaturaBrowserPage(AttrezzaturaBrowserPageViewModel viewModel) : this()
        {

            // The same instance is kept in the field and set as BindingContext.
            this.BindingContext = this.viewModel = viewModel;
        }


    }
}
