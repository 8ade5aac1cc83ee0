// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage that PopupNavigation shows above the app's page.
// The host program draws the pages of PopupNavigation.Instance.PopupStack and hands the hardware back button to
// Popup.SendBackPressed; it makes no tap outside a popup's content, so OnBackgroundClicked is only overridden.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        /// <summary>
        /// Whether a tap on the background, outside the content, closes the popup.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>
        /// Returns true when a tap on the background is to close the popup.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        /// <summary>
        /// A popup leaves the back button to Popup.SendBackPressed, which closes it; an override returns true
        /// to keep it open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
