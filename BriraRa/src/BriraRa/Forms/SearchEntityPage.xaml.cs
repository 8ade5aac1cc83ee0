/*
 * A modal search page bound to a SearchListViewModel, which pops itself when SelectedItem changes
 * or when the cancel toolbar item is tapped, and raises Cancelled each time it disappears. Each
 * time it appears, focus moves to the search field, and a Nuovo item appears only if
 * NewItemCommand is set.
 */
using One.Forms.ViewModels;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchEntityPage : ContentPage
    {
        private SearchEntityPage()
        {
            InitializeComponent();
        }

        public SearchEntityPage(SearchListViewModel viewModel)
            : this()
        {
            BindingContext = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            if (viewModel.NewItemCommand != null)
            {
                // Index 0 puts Nuovo ahead of the toolbar items declared in XAML, and the view
                // model itself is passed as the command parameter.
                ToolbarItems.Insert(0,
                    new ToolbarItem
                    {
                        Text = "Nuovo",
                        IconImageSource = "NewDocument.png",
                        Command = viewModel.NewItemCommand,
                        CommandParameter = viewModel
                    });
            }
        }

        private async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to SelectedItem, even back to null, closes the modal.
            if (e.PropertyName == nameof(SearchListViewModel.SelectedItem))
                await Navigation.PopModalAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.Current.InvokeOnMainThread(() =>
            {
                search.FocusSearchText();
            });
        }

        protected override void OnDisappearing()
        {
            Cancelled?.Invoke(this, EventArgs.Empty);
            base.OnDisappearing();
        }

        private async void CancelToolbarItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                App.Current.Messages.Error(ex);
            }
        }

        public event EventHandler Cancelled;
    }
}
