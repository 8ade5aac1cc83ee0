/*
 * Builds, in code, the row template for a popup page that lists promotions. Each row is a ViewCell
 * holding a grid: the top row shows the code, price info, promo price, stock quantity and date,
 * and the second row shows the note. Each binding resolves against the row's item. Editability,
 * price-info styling and the reset command come from the item itself, and the displayed data comes
 * from its Promo and PromoRig properties.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PromoPage : PopupPage
	{
		/// <summary>
		/// Only loads the XAML-defined content; the row template is built separately by
		/// CreatePromoItemTemplate.
		/// </summary>
		public PromoPage()
		{
			InitializeComponent();
		}

		private DataTemplate CreatePromoItemTemplate()
		{
			// The factory runs for every cell that is created, so each row gets its own grid and
			// controls instead of sharing view instances.
			return new DataTemplate(() =>
			{
				var grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition());
				grid.RowDefinitions.Add(new RowDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());

				var labelCod = new Label
				{
					VerticalTextAlignment = TextAlignment.Center
				};
				labelCod.SetBinding(Label.TextProperty, new Binding("Promo.Key.Cod"));
				Grid.SetRow(labelCod, 0);
				Grid.SetColumn(labelCod, 0);
				grid.Children.Add(labelCod);

				var labelInfoPrezzo = new Label
				{
					FontAttributes = FontAttributes.Bold,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.End
				};
				labelInfoPrezzo.SetBinding(Label.TextProperty, new Binding("PromoRig.InfoPrezzo"));
				labelInfoPrezzo.SetBinding(Label.TextDecorationsProperty, new Binding("InfoPrezzoDecor"));
				labelInfoPrezzo.SetBinding(Label.TextColorProperty, new Binding("InfoPrezzoColor"));
				// Disabling the label when the promo price is not editable also keeps the
				// double-tap reset gesture below from acting on it.
				labelInfoPrezzo.SetBinding(VisualElement.IsEnabledProperty, new Binding("PrzPromoEditable"));
				var resetTap = new TapGestureRecognizer
				{
					NumberOfTapsRequired = 2
				};
				// The reset command is bound from the row item, so each row resets its own promo
				// price.
				resetTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ResetPrzPromoCommand"));
				labelInfoPrezzo.GestureRecognizers.Add(resetTap);
				Grid.SetRow(labelInfoPrezzo, 0);
				Grid.SetColumn(labelInfoPrezzo, 1);
				grid.Children.Add(labelInfoPrezzo);

				var entryPrzPromo = new Entry
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.End
				};
				// TwoWay writes the typed text back to PrzPromo. This entry and labelPrzPromo
				// share row 0, column 2, and their visibility is bound to PrzPromoEditable and its
				// inverse. When the flag is true, only the entry shows; when it is false, only the
				// label shows.
				entryPrzPromo.SetBinding(Entry.TextProperty, new Binding("PrzPromo", BindingMode.TwoWay));
				entryPrzPromo.SetBinding(VisualElement.IsVisibleProperty, new Binding("PrzPromoEditable"));
				Grid.SetRow(entryPrzPromo, 0);
				Grid.SetColumn(entryPrzPromo, 2);
				grid.Children.Add(entryPrzPromo);

				var labelPrzPromo = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.End
				};
				labelPrzPromo.SetBinding(Label.TextProperty, new Binding("PrzPromo"));
				labelPrzPromo.SetBinding(VisualElement.IsVisibleProperty, new Binding("PrzPromoEditable", converter: new One.Forms.Converters.InverseBooleanConverter()));
				Grid.SetRow(labelPrzPromo, 0);
				Grid.SetColumn(labelPrzPromo, 2);
				grid.Children.Add(labelPrzPromo);

				var labelQtaMag = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.End
				};
				// The converter turns the raw quantity into display text rather than showing the
				// value unformatted.
				labelQtaMag.SetBinding(Label.TextProperty, new Binding("PromoRig.QtaMag", converter: new BriraRa.Forms.Converters.QtyToFormattedStringConverter()));
				Grid.SetRow(labelQtaMag, 0);
				Grid.SetColumn(labelQtaMag, 3);
				grid.Children.Add(labelQtaMag);

				var labelAData = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.End
				};
				labelAData.SetBinding(Label.TextProperty, new Binding("Promo.AData", converter: new One.Forms.Converters.DateToStringConverter()));
				Grid.SetRow(labelAData, 0);
				Grid.SetColumn(labelAData, 4);
				grid.Children.Add(labelAData);

				var labelNote = new Label();
				labelNote.SetBinding(Label.TextProperty, new Binding("Promo.Note"));
				Grid.SetRow(labelNote, 1);
				Grid.SetColumn(labelNote, 0);
				// The note sits on the second row and spans four columns starting at column 0.
				Grid.SetColumnSpan(labelNote, 4);
				grid.Children.Add(labelNote);

				// Wrapping the grid in a ViewCell gives the template the Cell type that list views
				// expect.
				return new ViewCell
				{
					View = grid
				};
			});
		}
	}
}
