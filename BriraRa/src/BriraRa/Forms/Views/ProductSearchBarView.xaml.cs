/*
 * A search bar view wraps a search field, an "only available" toggle and a search-mode button, and
 * re-raises their actions as its own events for the page that hosts it. Text and toggle changes
 * are passed on unless a clear requested by a ProductListPageViewModel binding context is in
 * progress. The search mode switches between Contains and StartWith, and the button icon is kept
 * in step with it. Focus and Clear run on the main thread after a short delay.
 */
namespace BriraRa.Forms.Views
{
    using Constants;
    using FFImageLoading.Forms;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Application = BriraRa.Application;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductSearchBarView : ContentView
    {
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<ToggledEventArgs> ToggleChanged;
        public event EventHandler MoveUp;
        public event EventHandler MoveDown;
        public event EventHandler Add;
        public event EventHandler SearchModeChanged;

        /// <summary>
        /// Starts as Contains, so the constructor's call to UpdateSearchModeButtonStatus shows the
        /// contains icon.
        /// </summary>
        SearchMode searchMode = SearchMode.Contains;
        private FileImageSource startWithIcon;
        private FileImageSource containsIcon;
        /// <summary>
        /// True only while ProductSearchBarView_ClearSearch runs; while it is set, TextChanged and
        /// ToggleChanged are not raised.
        /// </summary>
        bool clearingSearch;

        public ProductSearchBarView()
        {
            InitializeComponent();

            // Both icons must be assigned before UpdateSearchModeButtonStatus runs, or the button
            // source would be set to null.
            startWithIcon = (FileImageSource)"StartWith.png";
            containsIcon = (FileImageSource)"Contains.png";
            UpdateSearchModeButtonStatus();

            toggleOnlyAvailable.Toggled += ToggleOnlyAvailable_Toggled;

            this.searchBar.TextChanged += SearchBar_TextChanged;
        }

        

        protected override void OnBindingContextChanged()
        {
            // The handler is detached while the base call applies the new binding context, so
            // toggle changes made by bindings at that point are not raised as ToggleChanged.
            toggleOnlyAvailable.Toggled -= ToggleOnlyAvailable_Toggled;

            base.OnBindingContextChanged();

            if (BindingContext is ViewModels.ProductListPageViewModel vm)
            {
                vm.ClearSearch += ProductSearchBarView_ClearSearch;
            }

            toggleOnlyAvailable.Toggled += ToggleOnlyAvailable_Toggled;
        }

        private void ProductSearchBarView_ClearSearch(object sender, EventArgs e)
        {
            // The empty catch swallows any exception from setting Text, so the flag is always
            // reset afterwards.
            clearingSearch = true;
            try
            {
                searchBar.Text = "";
            }
            catch
            {

            }
            clearingSearch = false;
        }

        public event EventHandler<TextChangedEventArgs> BarcodeInserted;
        private void SearchBar_BarcordeInserted(object sender, EventArgs e)
        {
            // The event carries an empty old text and the current search text as the new text.
            BarcodeInserted?.Invoke(this, new TextChangedEventArgs("", searchBar.Text));
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(!clearingSearch)
                TextChanged?.Invoke(this, e);
        }

        private void ToggleOnlyAvailable_Toggled(object sender, ToggledEventArgs e)
        {
            if (!clearingSearch)
                ToggleChanged?.Invoke(this, e);
        }

        private void ButtonSearchMode_Clicked(object sender, EventArgs args)
        {
            ToggleSearchMode();
        }

        public string Text
        {
            get { return searchBar.Text; }
            set { searchBar.Text = value; }
        }

        public bool OnlyDisp { get { return toggleOnlyAvailable.IsToggled; } }

        public SearchMode SearchMode
        {
            get { return searchMode; }
            set
            {
                // Assigning the current mode again does nothing, so SearchModeChanged fires only
                // on a real change.
                if(searchMode != value)
                {
                    searchMode = value;
                    UpdateSearchModeButtonStatus();
                    SearchModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void Focus()
        {
            // The 250 ms delay runs before the field takes focus.
            Application.Current.InvokeOnMainThread(async () =>
            {
                await Task.Delay(250);
                searchBar.Focus();
            });
        }

        public void Clear()
        {
            Application.Current.InvokeOnMainThread(async () =>
            {
                await Task.Delay(250);
                // Clear detaches the handler instead of using clearingSearch, so no TextChanged is
                // raised for this reset and toggle events are left alone.
                searchBar.TextChanged -= SearchBar_TextChanged;
                searchBar.Text = "";
                searchBar.TextChanged += SearchBar_TextChanged;
            });
        }

        private void searchBar_MoveDown(object sender, EventArgs e)
        {
            MoveDown?.Invoke(this, e);
        }

        private void searchBar_MoveUp(object sender, EventArgs e)
        {
            MoveUp?.Invoke(this, e);
        }

        private void searchBar_Add(object sender, EventArgs e)
        {
            Add?.Invoke(this, e);
        }

        private void UpdateSearchModeButtonStatus()
        {
            if (searchMode == SearchMode.StartWith)
            {
                buttonSearchMode.Source = startWithIcon;
                return;
            }
            buttonSearchMode.Source = containsIcon;
        }

        private void ToggleSearchMode()
        {
            // Goes through the SearchMode property, so the icon and the event follow. For example,
            // StartWith becomes Contains, and any other mode becomes StartWith.
            if (SearchMode == SearchMode.StartWith)
            {
                SearchMode = SearchMode.Contains;
                return;
            }
            SearchMode = SearchMode.StartWith;
        }
    }
}
