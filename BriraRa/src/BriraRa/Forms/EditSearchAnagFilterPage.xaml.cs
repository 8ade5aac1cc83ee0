/*
 * Shows a popup where the user edits a SearchAnagOptions instance that is bound as the page's
 * binding context. Reset restores that instance to its defaults, and close dismisses the popup and
 * then raises Confirm. Exceptions from either button are reported through
 * Application.Current.Messages.Error.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using BriraRa.Searches;
using Xamarin.Forms;

using PopupPage = Rg.Plugins.Popup.Pages.PopupPage;

namespace BriraRa.Forms
{
    public partial class EditSearchAnagFilterPage : PopupPage
    {
        private SearchAnagOptions options;
        public event EventHandler Confirm;

        private EditSearchAnagFilterPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
        }

        public EditSearchAnagFilterPage(SearchAnagOptions options) : this()
        {
            // The bindings change the caller's own options object in place, so the caller sees the
            // edits without a copy.
            this.BindingContext = this.options = options;
        }

        private void ButtonResetToDefaults_Clicked(object sender, EventArgs e)
        {
            try
            {
                (BindingContext as SearchAnagOptions)?.ResetToDefaults();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private async void ButtonClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                await this.Navigation.PopPopupAsync();
                // Confirm fires only after the popup is gone, and if popping throws, subscribers
                // are not notified.
                Confirm?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
