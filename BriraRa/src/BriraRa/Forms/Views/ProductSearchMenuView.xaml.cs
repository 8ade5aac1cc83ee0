/*
 * Side menu of product filters for a product list page. Taps on its buttons, or a pick in the
 * category list, raise RequestClose, clear the category selection and ask the
 * ProductListPageViewModel captured from the binding context to reload the articles. Exceptions
 * from any load are caught and passed to Application.Current.Messages.Error.
 */
namespace BriraRa.Forms.Views;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProductSearchMenuView : Xamarin.Forms.ContentView
{
    bool showDailySales;
    BriraRa.Forms.ViewModels.ProductListPageViewModel viewModel;

    public bool ShowDailySales
    {
        // The chained assignment stores the value in the field and applies it to the daily-sales
        // container's visibility in one step.
        get => this.showDailySales; set => this.containerDisplayDailySales.IsVisible = this.showDailySales = value;
    }

    public event EventHandler RequestClose;

    public ProductSearchMenuView()
	{
		this.InitializeComponent();

		this.WidthRequest = 300;
		this.BackgroundColor = Xamarin.Forms.Color.WhiteSmoke;
		this.HeightRequest = 500;

		var displayAllGesture = new Xamarin.Forms.TapGestureRecognizer();
		displayAllGesture.Tapped += async (s, e) => await this.DisplayAll();
		this.buttonDisplayAll.GestureRecognizers.Add(displayAllGesture);

		var displayDailySalesGesture = new Xamarin.Forms.TapGestureRecognizer();
		displayDailySalesGesture.Tapped += async (s, e) => await this.DisplayDailySales();
		this.buttonDisplayDailySales.GestureRecognizers.Add(displayDailySalesGesture);

		var displayPreferredGesture = new Xamarin.Forms.TapGestureRecognizer();
		// This recognizer is also attached to buttonDisplayPreferredCustomer in
		// OnBindingContextChanged, so the sender decides whether general or customer preferred
		// articles are loaded.
		displayPreferredGesture.Tapped += async (s, e) =>
		{
			if(s == this.buttonDisplayPreferred) await this.DisplayPreferred();
			else await this.DisplayPreferredCustomer();
		};
		this.buttonDisplayPreferred.GestureRecognizers.Add(displayPreferredGesture);
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();

		viewModel = BindingContext as BriraRa.Forms.ViewModels.ProductListPageViewModel;
		if(viewModel?.DocumentViewModel?.Doc?.Anag != null)
		{
			this.layoutPreferredCustomer.IsVisible = true;
			// Index 0 is the preferred-button recognizer added in the constructor, so this button
			// shares that handler.
			this.buttonDisplayPreferredCustomer.GestureRecognizers.Add(this.buttonDisplayPreferred.GestureRecognizers[0]);
		}
	}

	async Task DisplayAll()
	{
		try
		{
			RaiseRequestClose();
			// Clearing the selection raises OnCategorySelected with a null item, which that
			// handler ignores.
			listViewCategory.SelectedItem = null;
			await viewModel.ReadAllArticoli();
		}
		catch(Exception ex)
		{
			Application.Current.Messages.Error(ex);
		}
	}

	async Task DisplayDailySales()
	{
		try
		{
			RaiseRequestClose();
			listViewCategory.SelectedItem = null;
			await viewModel.ReadDailySalesArticoli();
		}
		catch(Exception ex)
		{
			Application.Current.Messages.Error(ex);
		}
	}

	async Task DisplayPreferred()
	{
		try
		{
			RaiseRequestClose();
			listViewCategory.SelectedItem = null;
			await viewModel.ReadAllArticoliPreferred();
		}
		catch(Exception ex)
		{
			Application.Current.Messages.Error(ex);
		}
	}

	async Task DisplayPreferredCustomer()
	{
		try
		{
			RaiseRequestClose();
			listViewCategory.SelectedItem = null;
			await viewModel.ReadCustomerArticoliPreferred();
		}
		catch(Exception ex)
		{
			Application.Current.Messages.Error(ex);
		}
	}

	async void OnCategorySelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
	{
		// A null item comes from the other handlers clearing the selection, so no load runs for
		// it.
		if(e.SelectedItem == null) return;

		try
		{
			var item = (BriraRa.Forms.ViewModels.TbRaggrViewModel)e.SelectedItem;
			// The menu closes only for a category with no sub-items. For one with children it
			// stays open, although the articles still reload.
			if(item.SubItemCount == 0) RaiseRequestClose();

			if(viewModel.HasSelectedCategories) await viewModel.ReadAllArticoliBySelectedTbRaggr();
			else
			{
				// Each child's Cod fills the array in enumeration order, so two children give a
				// two-element array of their codes.
				var items = item.GetAllChildrenItems();
				string[] inCategories = new string[items.Count];
				int i = 0;
				foreach(BriraRa.Controls.AccordionItem ai in items)
				{
					inCategories[i] = ((BriraRa.Forms.ViewModels.TbRaggrViewModel)ai).Cod;
					i++;
				}
				// The code "nessuno" is passed on as an empty string. Any other code is passed
				// unchanged.
				await viewModel.ReadAllArticoliByTbRaggr(item.Cod == "nessuno" ? "" : item.Cod, inCategories);
			}
		}
		catch(Exception ex)
		{
			Application.Current.Messages.Error(ex);
		}
	}

	bool RaiseRequestClose()
	{
		// The method always returns true, whether or not anyone is subscribed to RequestClose.
		const bool wasHandled = true;
		RequestClose?.Invoke(this, EventArgs.Empty);
		return wasHandled;
	}
}
