/*
 * Builds in code the cell layout for one promotion row in the popup's list, binding every control
 * to properties of the row object that becomes the cell's binding context. The first grid row
 * shows the code, price info, promo price, quantity and end date, and the second row shows the
 * note. The promo price cell puts an editable entry and a read-only label in the same grid cell,
 * and only one of them is visible for a given value of PrzPromoEditable. A double tap on the price
 * info label sends the row object to the row's reset command.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using Xamarin.Forms;

namespace BriraRa.Forms
{
    public partial class PromoPage : global::Rg.Plugins.Popup.Pages.PopupPage
    {
        private sealed partial class PromoRowTemplate
        {
            internal object LoadDataTemplate()
            {
                // The first grid row holds the per-promotion values and the second holds the note
                // text.
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                var codeLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(codeLabel, 0);
                Grid.SetColumn(codeLabel, 0);
                // Binding paths with dots, such as Promo.Key.Cod, follow nested properties of the
                // row object, so a null Promo or Key leaves the text empty.
                codeLabel.SetBinding(Label.TextProperty, "Promo.Key.Cod");
                grid.Children.Add(codeLabel);

                var priceInfoLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetRow(priceInfoLabel, 0);
                Grid.SetColumn(priceInfoLabel, 1);
                priceInfoLabel.SetBinding(Label.TextProperty, "PromoRig.InfoPrezzo");
                // Besides its text, the decoration and colour of this label come from the row, so
                // the row can restyle the price info.
                priceInfoLabel.SetBinding(Label.TextDecorationsProperty, "InfoPrezzoDecor");
                priceInfoLabel.SetBinding(Label.TextColorProperty, "InfoPrezzoColor");
                // The price info label is enabled only while the promo price is editable.
                priceInfoLabel.SetBinding(VisualElement.IsEnabledProperty, "PrzPromoEditable");
                var resetTap = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 2
                };
                // Binding the parameter to "." passes the whole row object to the command, so the
                // handler knows which row to reset.
                resetTap.SetBinding(TapGestureRecognizer.CommandProperty, "ResetPrzPromoCommand");
                resetTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                priceInfoLabel.GestureRecognizers.Add(resetTap);
                grid.Children.Add(priceInfoLabel);

                var promoPriceEntry = new Entry
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetRow(promoPriceEntry, 0);
                Grid.SetColumn(promoPriceEntry, 2);
                // TwoWay writes the typed text back into PrzPromo on the row.
                promoPriceEntry.SetBinding(Entry.TextProperty, "PrzPromo", BindingMode.TwoWay);
                // The editable entry and the label below share column 2, and PrzPromoEditable
                // decides which one is visible.
                promoPriceEntry.SetBinding(VisualElement.IsVisibleProperty, "PrzPromoEditable");
                grid.Children.Add(promoPriceEntry);

                var promoPriceLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetRow(promoPriceLabel, 0);
                Grid.SetColumn(promoPriceLabel, 2);
                promoPriceLabel.SetBinding(Label.TextProperty, "PrzPromo");
                // InverseBooleanConverter shows this read-only label only when PrzPromoEditable is
                // false, so the two controls never show together.
                promoPriceLabel.SetBinding(VisualElement.IsVisibleProperty, "PrzPromoEditable", converter: new global::One.Forms.Converters.InverseBooleanConverter());
                grid.Children.Add(promoPriceLabel);

                var quantityLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetRow(quantityLabel, 0);
                Grid.SetColumn(quantityLabel, 3);
                // The quantity goes through a converter that turns the numeric value into display
                // text.
                quantityLabel.SetBinding(Label.TextProperty, "PromoRig.QtaMag", converter: new global::BriraRa.Forms.Converters.QtyToFormattedStringConverter());
                grid.Children.Add(quantityLabel);

                var endDateLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetRow(endDateLabel, 0);
                Grid.SetColumn(endDateLabel, 4);
                // The end date comes from Promo.AData and is turned into text by
                // DateToStringConverter.
                endDateLabel.SetBinding(Label.TextProperty, "Promo.AData", converter: new global::One.Forms.Converters.DateToStringConverter());
                grid.Children.Add(endDateLabel);

                var noteLabel = new Label();
                Grid.SetRow(noteLabel, 1);
                Grid.SetColumn(noteLabel, 0);
                // The note starts at column 0 of the second row and spans four columns, so long
                // text has room under the row values.
                Grid.SetColumnSpan(noteLabel, 4);
                noteLabel.SetBinding(Label.TextProperty, "Promo.Note");
                grid.Children.Add(noteLabel);

                // The grid is wrapped in a ViewCell, which is the object returned to the caller.
                var viewCell = new ViewCell
                {
                    View = grid
                };
                return viewCell;
            }
        }
    }
}
