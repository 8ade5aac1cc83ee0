/*
 * Popup that shows a search list bound to a SearchListViewModel and closes itself with a null
 * result. It closes when the view model reports a change to SelectedItem or when the cancel
 * toolbar item is clicked. Once the binding context is set, it focuses the search field.
 */
using One.Forms.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace One.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchListPopupPage : Popup
    {
        SearchListViewModel viewModel;

        public event EventHandler Cancelled;

        private SearchListPopupPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to the private constructor runs InitializeComponent first, so searchView exists
        /// when the BindingContext assignment below triggers OnBindingContextChanged.
        /// </summary>
        public SearchListPopupPage(SearchListViewModel viewModel) : this()
        {
            this.viewModel = viewModel;

            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;

            this.BindingContext = viewModel;
        }

		protected override async void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// The method waits 200 ms before focusing. Being async void, the code that set the
			// binding context does not wait for it.
			await Task.Delay(200);
            
            this.searchView.Focus();
        }

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change notification for SelectedItem closes the popup, including one that sets
            // it to null.
            if (e.PropertyName == nameof(SearchListViewModel.SelectedItem))
                Dismiss(null);
        }

		private void CancelToolbarItem_Clicked(object sender, EventArgs e)
        {
            try
            { this.Dismiss(null); }
            catch(Exception ex)
            {
                // If there is no current app, the error is dropped without being shown.
                OneApp.Current?.Messages.Error(ex);
            }
        }
	}
}
