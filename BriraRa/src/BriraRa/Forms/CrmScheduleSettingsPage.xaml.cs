/*
 * Shows schedule settings as a popup bound to a supplied view model, and closes itself through the
 * popup navigation service.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrmScheduleSettingsPage : PopupPage
    {
        BriraRa.Forms.ViewModels.CrmScheduleSettingsPageViewModel viewModel;

        public CrmScheduleSettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
        }

        public CrmScheduleSettingsPage(BriraRa.Forms.ViewModels.CrmScheduleSettingsPageViewModel viewModel) : this()
        {
            // Chaining to this() loads the XAML first, so the bindings resolve against the view
            // model.
            BindingContext = this.viewModel = viewModel;
        }

        private async void ButtonClose_Clicked(object sender, EventArgs e)
        {
            // Passing true animates the close.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}
