/*
 * Shows a modal search list bound to a SearchListViewModel and closes it once, either when the
 * view model reports a new SelectedItem or when the cancel toolbar item is clicked. A shared
 * closing flag makes sure only the first of these triggers pops the page.
 */
using One.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace One.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchListPage : ContentPage
    {
        /// <summary>
        /// Set before the first PopModalAsync so later selections or cancel clicks do not pop
        /// another modal page.
        /// </summary>
        bool closing;

        public event EventHandler Cancelled;


        private SearchListPage()
        {
            InitializeComponent();
        }

        public SearchListPage(SearchListViewModel viewModel) : this()
        {
            BindingContext = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            if (viewModel.NewItemCommand != null)
            {
                // Index 0 puts this item ahead of the XAML-declared toolbar items, and it is added
                // only when the view model supplies a command.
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

        private async void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem" && !closing)
            {
                closing = true;
                _ = await Navigation.PopModalAsync();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            OneApp.Current?.InvokeOnMainThread(async () =>
            {
                // Focus is requested on the main thread half a second after appearing.
                await Task.Delay(500);

                search.FocusSearchText();
            });
        }

        protected override void OnDisappearing()
        {
            // Raised on every disappearance, including after a selection closes the page.
            Cancelled?.Invoke(this, EventArgs.Empty);

            base.OnDisappearing();
        }

        private async void CancelToolbarItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!closing)
                {
                    closing = true;
                    _ = await Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                // Pop failures are reported, and closing stays true, so later clicks do nothing.
                OneApp.Current?.Messages.Error(ex);
            }
        }
    }
}
