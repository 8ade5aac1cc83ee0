/*
 * Popup page with compiled XAML; the view-model constructor chains to the parameterless one, so
 * the layout is built before bindings apply.
 */
using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BriraRa.Forms {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class WidgetSettingsPage : PopupPage {

        private WidgetSettingsPageViewModel viewModel;

        public WidgetSettingsPage () {
            InitializeComponent ();
        }

        public WidgetSettingsPage (WidgetSettingsPageViewModel viewModel) : this () {
            // Stores the same object as BindingContext, keeping a typed reference.
            BindingContext = this.viewModel = viewModel;
        }

    }
}
