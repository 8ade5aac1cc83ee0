/*
 * Presents a popup search page that closes itself once the supplied search view model reports a
 * change to its selected item. The public constructor stores the model and subscribes to its
 * property changes. The binding context is set only when the page appears, then the search box
 * takes focus. Every disappearance raises Cancelled.
 */
using One.Forms.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfSchedule.XForms;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchEntityPopupPage : PopupPage
    {
        SearchListViewModel viewModel;

        /// <summary>
        /// Private, so callers must pass a view model; the public constructor chains here to load
        /// the XAML first.
        /// </summary>
        private SearchEntityPopupPage()
        {
            InitializeComponent();
        }

        public SearchEntityPopupPage(SearchListViewModel viewModel) : this()
        {
            this.viewModel = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any SelectedItem change, even to null, closes the page.
            if (e.PropertyName == nameof(SearchListViewModel.SelectedItem))
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Application.Current.InvokeOnMainThread(() =>
            {
                BindingContext = viewModel;
            });
            searchView.Focus();
        }

        public event System.EventHandler Cancelled;

        protected override void OnDisappearing()
        {
            Cancelled?.Invoke(this, System.EventArgs.Empty);
            base.OnDisappearing();
        }

        async void CancelToolbarItem_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();
            }
            catch (System.Exception ex)
            {
                // Pop failures are reported here rather than escaping the async void handler.
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
