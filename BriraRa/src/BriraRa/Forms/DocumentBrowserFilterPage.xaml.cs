/*
 * A popup page that the filter view model opens and closes through its ShowPage and HidePage
 * events, which the constructor subscribes to. Closing by the button or the back key unsubscribes
 * both handlers and then raises Apply, so this instance cannot be reopened afterwards.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class DocumentBrowserFilterPage : PopupPage
  {
    ViewModels.DocumentBrowserFilterViewModel viewModel;
    /// <summary>
    /// Raised only by the close button or the back key, never when the view model hides the page
    /// through HidePage.
    /// </summary>
    public event EventHandler Apply;

    DocumentBrowserFilterPage()
    {
      InitializeComponent();
    }

    public DocumentBrowserFilterPage(ViewModels.DocumentBrowserFilterViewModel viewModel) : this()
    {
      viewModel.HidePage += ViewModel_HidePage;
      viewModel.ShowPage += ViewModel_ShowPage;
      BindingContext = this.viewModel = viewModel;
    }

    private async void ViewModel_ShowPage(object sender, EventArgs e)
    {
      // Pushes this same instance without animation.
      await PopupNavigation.Instance.PushAsync(this, false);
    }

    private async void ViewModel_HidePage(object sender, EventArgs e)
    {
      await PopupNavigation.Instance.PopAsync(false);
    }

    async void buttonClose_Clicked(object sender, EventArgs e)
    {
      await PopupNavigation.Instance.PopAsync(true);
      viewModel.HidePage -= ViewModel_HidePage;
      viewModel.ShowPage -= ViewModel_ShowPage;

      Apply?.Invoke(this, EventArgs.Empty);
    }

    protected override bool OnBackButtonPressed()
    {
      // The base result is returned unchanged after the handlers are removed.
      var baseResult = base.OnBackButtonPressed();

      viewModel.HidePage -= ViewModel_HidePage;
      viewModel.ShowPage -= ViewModel_ShowPage;

      Apply?.Invoke(this, EventArgs.Empty);

      return baseResult;
    }
  }
}
