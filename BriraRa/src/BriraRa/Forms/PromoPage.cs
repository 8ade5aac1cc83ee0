/*
 * Builds the header cell for a grouped list in code: a silver band with bold title and detail text
 * bound to each group's "Text" and "DetailText" properties, above a fixed heading row for the
 * item, kit quantity, price and total columns.
 */
namespace BriraRa.Forms {
    using Xamarin.Forms;
    using Rg.Plugins.Popup.Pages;

    public partial class PromoPage : PopupPage {
        private static ViewCell CreateGroupHeaderCell() {
            var viewCell = new ViewCell();
            // The list uses this fixed height only when it allows uneven row heights.
            viewCell.Height = 28;

            var stackLayout = new StackLayout();
            stackLayout.Margin = new Thickness(0, 8, 0, 0);
            stackLayout.BackgroundColor = Color.Silver;

            var titleLabel = new Label();
            // Bindings resolve against the cell's binding context, so the names must match the
            // group object's properties exactly.
            titleLabel.SetBinding(Label.TextProperty, "Text");
            titleLabel.FontAttributes = FontAttributes.Bold;
            // A dynamic resource makes the size follow later changes to "MediumTextSize"; until
            // the key is found, the default size stays.
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "MediumTextSize");
            titleLabel.HorizontalTextAlignment = TextAlignment.Center;
            stackLayout.Children.Add(titleLabel);

            var detailLabel = new Label();
            detailLabel.SetBinding(Label.TextProperty, "DetailText");
            detailLabel.HorizontalTextAlignment = TextAlignment.Center;
            detailLabel.FontAttributes = FontAttributes.Bold;
            stackLayout.Children.Add(detailLabel);

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22) });
            // Star widths are relative shares: 0.5, 0.15, 0.15 and 0.20 sum to 1.0, so an 80-unit
            // row splits into 40, 12, 12 and 16.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.20, GridUnitType.Star) });

            // The box spans all four columns and is added before the labels, so it paints a
            // background behind them.
            var boxView = new BoxView();
            Grid.SetRow(boxView, 0);
            Grid.SetColumn(boxView, 0);
            Grid.SetColumnSpan(boxView, 4);
            boxView.BackgroundColor = Color.WhiteSmoke;
            grid.Children.Add(boxView);

            var itemLabel = new Label();
            Grid.SetRow(itemLabel, 0);
            Grid.SetColumn(itemLabel, 0);
            itemLabel.Text = "Articolo";
            grid.Children.Add(itemLabel);

            var quantityLabel = new Label();
            Grid.SetRow(quantityLabel, 0);
            Grid.SetColumn(quantityLabel, 1);
            quantityLabel.Text = "Q.tà kit";
            // The numeric headings are end-aligned, while the item heading keeps the default start
            // alignment.
            quantityLabel.HorizontalTextAlignment = TextAlignment.End;
            grid.Children.Add(quantityLabel);

            var priceLabel = new Label();
            Grid.SetRow(priceLabel, 0);
            Grid.SetColumn(priceLabel, 2);
            priceLabel.Text = "Prezzo";
            priceLabel.HorizontalTextAlignment = TextAlignment.End;
            grid.Children.Add(priceLabel);

            var totalLabel = new Label();
            Grid.SetRow(totalLabel, 0);
            Grid.SetColumn(totalLabel, 3);
            totalLabel.Text = "Totale";
            totalLabel.HorizontalTextAlignment = TextAlignment.End;
            grid.Children.Add(totalLabel);

            stackLayout.Children.Add(grid);
            viewCell.View = stackLayout;
            return viewCell;
        }
    }
}
