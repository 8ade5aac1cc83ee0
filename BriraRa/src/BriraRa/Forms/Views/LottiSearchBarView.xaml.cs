/*
 * Wraps a search bar with a search-mode button and two filter toggles, and re-reads lots through
 * the bound DocumentRowLottiPageViewModel whenever the text, mode or toggles change. Each reload
 * passes the current text plus both toggle states to ReadLottiByDisp. A clearingSearch flag, set
 * while the text is being emptied, suppresses these reloads. Keyboard-style events from the inner
 * bar are re-raised as this view's own MoveUp, MoveDown, Add and BarcodeInserted events.
 */
using BriraRa.Constants;
using BriraRa.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LottiSearchBarView : ContentView
	{
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public string Text
		{
			get => searchBar.Text;
			set => searchBar.Text = value;
		}

		public event EventHandler MoveUp;
		public event EventHandler MoveDown;
		public event EventHandler Add;
		public event EventHandler SearchModeChanged;
		public event EventHandler<TextChangedEventArgs> BarcodeInserted;

		public Constants.SearchMode SearchMode 
		{
			get => searchMode; 
			// Acts only on a real change, so assigning the current mode neither redraws the icon
			// nor raises SearchModeChanged.
			set 
			{
				if (searchMode != value)
				{
					searchMode = value;
					UpdateSearchModeButtonStatus();
					SearchModeChanged?.Invoke(this, EventArgs.Empty);
				}
			} 
		}
		SearchMode searchMode = SearchMode.Contains;

		FileImageSource startWithIcon, containsIcon;
		bool clearingSearch = false;

		public LottiSearchBarView()
		{
			InitializeComponent();
			// Icons must be set before UpdateSearchModeButtonStatus, which shows the Contains icon
			// for the initial mode.
			startWithIcon = "StartWith.png";
			containsIcon = "Contains.png";
			UpdateSearchModeButtonStatus();

			searchBar.TextChanged += SearchBar_TextChanged;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (BindingContext is DocumentRowLottiPageViewModel vm)
			{
				// Handlers are detached while the toggles are synced from the view model, so
				// setting IsToggled does not trigger a reload; removing first also prevents double
				// subscription on repeated context changes.
				this.toggleOnlyAvailable.Toggled -= toggles_Toggled;
				this.toggleOnlyValid.Toggled -= toggles_Toggled;

				this.toggleOnlyAvailable.IsToggled = vm.ShowOnlyAvailable;
				this.toggleOnlyValid.IsToggled = vm.ShowOnlyValid;

				this.toggleOnlyAvailable.Toggled += toggles_Toggled;
				this.toggleOnlyValid.Toggled += toggles_Toggled;
			}
		}

		void LottiSearchBarView_ClearSearch(object sender, EventArgs e)
		{
			// Blocks the reload in SearchBar_TextChanged that emptying the text would otherwise
			// cause.
			clearingSearch = true;
			try
			{
				searchBar.Text = "";
			}
			catch { }
			clearingSearch = false;
		}

		void SearchBar_BarcordeInserted(object sender, EventArgs e)
		{
			// Reports the scanned code as the new text with an empty old text.
			BarcodeInserted?.Invoke(this, new TextChangedEventArgs("", searchBar.Text));
		}

		void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!clearingSearch)
			{
				((DocumentRowLottiPageViewModel)BindingContext).ReadLottiByDisp(Text, toggleOnlyAvailable.IsToggled, toggleOnlyValid.IsToggled);
				TextChanged?.Invoke(this, e);
			}
		}

		void ButtonSearchMode_Clicked(object sender, EventArgs args)
		{
			// Goes through the SearchMode setter, so the icon and SearchModeChanged update before
			// the reload.
			ToggleSearchMode();
			if (!clearingSearch)
			{
				if (BindingContext is DocumentRowLottiPageViewModel vm)
				{
					vm.ReadLottiByDisp(Text, toggleOnlyAvailable.IsToggled, toggleOnlyValid.IsToggled);
				}
			}
		}

		public void Focus()
		{
			Application.Current.InvokeOnMainThread(async () =>
			{
				// Focus is requested after a 250 ms pause on the main thread.
				await Task.Delay(250);
				searchBar.Focus();
			});
		}

		void searchBar_MoveDown(object sender, EventArgs e)
		{
			MoveDown?.Invoke(this, e);
		}

		void searchBar_MoveUp(object sender, EventArgs e)
		{
			MoveUp?.Invoke(this, e);
		}

		void searchBar_Add(object sender, EventArgs e)
		{
			Add?.Invoke(this, e);
		}

		void UpdateSearchModeButtonStatus()
		{
			switch (searchMode)
			{
				case SearchMode.StartWith:
					buttonSearchMode.Source = startWithIcon;
					break;
				case SearchMode.Contains:
				default:
					buttonSearchMode.Source = containsIcon;
					break;
			}
		}
		        
		/// <summary>
		/// Flips between the two modes, e.g. Contains becomes StartWith; any other value is treated
		/// as Contains.
		/// </summary>
		void ToggleSearchMode()
		{
			switch (SearchMode)
			{
				case SearchMode.StartWith:
					SearchMode = SearchMode.Contains;
					break;
				case SearchMode.Contains:
				default:
					SearchMode = SearchMode.StartWith;
					break;
			}
		}

        public void toggles_Toggled(object sender, EventArgs e)
        {
			if (!clearingSearch)
			{
				if (BindingContext is DocumentRowLottiPageViewModel vm)
				{
					vm.ReadLottiByDisp(Text, toggleOnlyAvailable.IsToggled, toggleOnlyValid.IsToggled);
				}
			}
		}
    }
}
