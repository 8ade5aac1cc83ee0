/*
 * Builds, in code, the row template for a list of stored document lines. Each row is a one-row,
 * nine-column grid whose labels and images bind to properties of the list item. Tapping anywhere
 * on the row runs ShowDocColCommand with DocStor. A plus area on the right runs PlusClickedCommand
 * with ArticoloViewModel and raises tapGestureRecognizerHeader_Tapped, and it overlays a cart
 * badge on its icon. Font sizes come from GetIdiomFontSize, which picks a named size on phones and
 * tablets and a fixed number on desktop.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using One.Forms;
using One.Forms.Converters;
using Xamarin.Essentials;
using FFImageLoading.Forms;

using BriraRa.Forms;
using BriraRa.Forms.Converters;

namespace BriraRa.Forms.Views
{
    public partial class DocStorView : ContentView
    {
        /// <summary>
        /// The factory passed to DataTemplate runs for each cell it creates, so every row gets its
        /// own grid, recognizers, converter instances and name scope, and no view object is shared
        /// between rows.
        /// </summary>
        private DataTemplate CreateDocStorItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // Each cell has its own name scope, so the same three names can be registered in
                // every row. A single shared scope would reject the second registration of a name
                // as a duplicate.
                Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);

                var grid = new Grid { RowSpacing = 0, ColumnSpacing = 1 };

                // Binding paths here and below resolve against the cell's binding context, which
                // is the list item. That item must expose ShowDocColCommand and DocStor for the
                // row tap to do anything.
                var rowTap = new TapGestureRecognizer();
                rowTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowDocColCommand");
                rowTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "DocStor");
                grid.GestureRecognizers.Add(rowTap);

                // Row height is 32 on desktop and 48 on other idioms.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.Idiom == TargetIdiom.Desktop ? 32 : 48) });

                // Columns 0, 2, 3, 4 and 5 are fixed at 50, 60, 30, 50 and 60. Columns 7 and 8
                // size to their content. Columns 1 and 6 split what is left in the ratio 0.3 to 1:
                // with 130 units left, column 1 gets 30 and column 6 gets 100.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var docTypeLabel = new Label
                {
                    Margin = new Thickness(2, 1, 0, 1),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Default", "12")
                };
                // Column 0 shows DesDocTipo, and column 1, right-aligned, shows DocStorInfo, both
                // taken directly from the item rather than from DocStor.
                docTypeLabel.SetBinding(Label.TextProperty, "DesDocTipo");
                grid.Children.Add(docTypeLabel, 0, 0);

                var docInfoLabel = new Label
                {
                    Margin = new Thickness(0, 1),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = GetIdiomFontSize("Default", "12")
                };
                docInfoLabel.SetBinding(Label.TextProperty, "DocStorInfo");
                grid.Children.Add(docInfoLabel, 1, 0);

                var dateLabel = new Label
                {
                    Margin = new Thickness(0, 1),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                // The date is turned into text by DateToStringConverter, and the quantity in
                // column 4 by QtyToFormattedStringConverter.
                dateLabel.SetBinding(Label.TextProperty, new Binding("DocStor.Data", converter: new DateToStringConverter()));
                grid.Children.Add(dateLabel, 2, 0);

                var unitLabel = new Label
                {
                    Margin = new Thickness(0, 1),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                unitLabel.SetBinding(Label.TextProperty, "DocStor.CodUmMag");
                grid.Children.Add(unitLabel, 3, 0);

                var qtyLabel = new Label
                {
                    Margin = new Thickness(0, 1, 2, 1),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                qtyLabel.SetBinding(Label.TextProperty, new Binding("DocStor.QtaMag", converter: new QtyToFormattedStringConverter()));
                grid.Children.Add(qtyLabel, 4, 0);

                var expiryLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                expiryLabel.SetBinding(Label.TextProperty, new Binding("DocStor.DataCons", converter: new DateToStringConverter()));
                // Expiry (column 5) and price (column 6) are switched by the same DocStor.IsVen
                // flag in opposite directions. When IsVen is true the price shows and the expiry
                // is hidden, and the reverse when it is false.
                expiryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DocStor.IsVen", converter: new InverseBooleanConverter()));
                grid.Children.Add(expiryLabel, 5, 0);

                var priceLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                priceLabel.SetBinding(Label.TextProperty, "DocStor.InfoPrezzo");
                priceLabel.SetBinding(VisualElement.IsVisibleProperty, "DocStor.IsVen");
                grid.Children.Add(priceLabel, 6, 0);

                var forwardImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 1, 0, 0),
                    WidthRequest = 16,
                    HeightRequest = 16,
                    DownsampleToViewSize = true
                };
                forwardImage.SetBinding(CachedImage.SourceProperty, "ForwardImage");
                // The arrow's visibility follows ShowDocColCommand through NotNullToBoolConverter,
                // the same converter applied to PlusClickedCommand for the plus area.
                forwardImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowDocColCommand", converter: new NotNullToBoolConverter()));
                grid.Children.Add(forwardImage, 7, 0);

                var plusLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 1,
                    Margin = new Thickness(0, 0, 16, 0)
                };
                plusLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("PlusClickedCommand", converter: new NotNullToBoolConverter()));

                // The plus area is an AbsoluteLayout 24 wide, so the badge can sit on top of the
                // icon. The tap recognizer is attached to this layout rather than to the image, so
                // taps on the badge count too.
                var plusAbsolute = new AbsoluteLayout { WidthRequest = 24 };
                var plusTap = new TapGestureRecognizer();
                plusTap.SetBinding(TapGestureRecognizer.CommandProperty, "PlusClickedCommand");
                plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ArticoloViewModel");
                // The event handler is attached in addition to the bound command, so one tap both
                // executes PlusClickedCommand and raises tapGestureRecognizerHeader_Tapped.
                plusTap.Tapped += tapGestureRecognizerHeader_Tapped;
                plusAbsolute.GestureRecognizers.Add(plusTap);

                var imageAdd = new CachedImage
                {
                    WidthRequest = 28,
                    HeightRequest = 28,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 0, 6, 0),
                    DownsampleToViewSize = true
                };
                imageAdd.SetBinding(CachedImage.SourceProperty, "PlusImage");
                plusAbsolute.Children.Add(imageAdd);

                var badgeShoppingCart = new Frame
                {
                    CornerRadius = 8,
                    Margin = new Thickness(0, 0, 1, 3),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.ForestGreen,
                    Opacity = 0.8,
                    HasShadow = false
                };
                // With PositionProportional, x and y of 1 put the 18 by 18 badge flush with the
                // bottom-right corner. In the 24-wide layout its left edge lands at (24 - 18) * 1
                // = 6.
                AbsoluteLayout.SetLayoutBounds(badgeShoppingCart, new Rectangle(1, 1, 18, 18));
                AbsoluteLayout.SetLayoutFlags(badgeShoppingCart, AbsoluteLayoutFlags.PositionProportional);
                // The badge appears only while ArticoloViewModel.InCart is true, and it shows
                // CartQtyFormatted.
                badgeShoppingCart.SetBinding(VisualElement.IsVisibleProperty, "ArticoloViewModel.InCart");

                var cartQtyLabel = new Label
                {
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 0, 1),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                cartQtyLabel.SetBinding(Label.TextProperty, "ArticoloViewModel.CartQtyFormatted");
                // A dynamic resource, unlike the fixed sizes elsewhere, updates the badge font if
                // SmallTextSize is replaced in the resources later.
                cartQtyLabel.SetDynamicResource(Label.FontSizeProperty, "SmallTextSize");
                badgeShoppingCart.Content = cartQtyLabel;
                plusAbsolute.Children.Add(badgeShoppingCart);

                plusLayout.Children.Add(plusAbsolute);

                // The "+1" label starts hidden, and no binding in this template changes its
                // visibility. It is reachable by its registered name below.
                var labelPlusOne = new Label
                {
                    TextColor = Color.Green,
                    Text = "+1",
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    IsVisible = false,
                    FontSize = GetIdiomFontSize("Title", "20")
                };
                AbsoluteLayout.SetLayoutBounds(labelPlusOne, new Rectangle(0.8, 0.5, 50, 28));
                AbsoluteLayout.SetLayoutFlags(labelPlusOne, AbsoluteLayoutFlags.PositionProportional);
                plusLayout.Children.Add(labelPlusOne);

                grid.Children.Add(plusLayout, 8, 0);

                // StyleId and the name scope entries give these three elements fixed names within
                // the cell, so code holding the cell can look them up with FindByName.
                imageAdd.StyleId = "imageAdd";
                nameScope.RegisterName("imageAdd", imageAdd);
                badgeShoppingCart.StyleId = "badgeShoppingCart";
                nameScope.RegisterName("badgeShoppingCart", badgeShoppingCart);
                labelPlusOne.StyleId = "labelPlusOne";
                nameScope.RegisterName("labelPlusOne", labelPlusOne);

                // The grid becomes the cell's view only after every child and name is in place,
                // and the finished cell is what the template hands to the list.
                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// On desktop the second argument is used and on other idioms the first. For example,
        /// ("Small", "12") converts "12" on desktop and "Small" elsewhere. The chosen string goes
        /// through FontSizeToDoubleConverter, and the result is cast to double, so a converter
        /// result that is not a double throws InvalidCastException.
        /// </summary>
        private static double GetIdiomFontSize(string defaultSize, string desktopSize)
        {
            var size = Device.Idiom == TargetIdiom.Desktop ? desktopSize : defaultSize;
            return (double)new FontSizeToDoubleConverter().Convert(size, typeof(double), null, CultureInfo.CurrentUICulture);
        }
    }
}
