/*
 * A popup page built from compiled XAML, binding its controls to a new help-browser view model
 * created for each instance.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HelpBrowserPopupPage : PopupPage
	{
		public HelpBrowserPopupPage()
		{
			InitializeComponent();

			BindingContext = new HelpBrowserPopupPageViewModel();
		}

		protected override bool OnBackgroundClicked()
		{
			// Defers to the popup base class, so background taps keep its default handling.
			return base.OnBackgroundClicked();
		}
	}
}
