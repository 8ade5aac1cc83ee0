/*
 * Highlights the button of the product-list layout that is currently selected. Each button binds
 * the view model's current Layouts value and passes its own layout name as ConverterParameter;
 * Convert maps that name to a Layouts member and returns the platform highlight color on a match,
 * Transparent otherwise. The static constructor picks the highlight color once per platform, and
 * every instance shares it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms.Converters
{
    internal class ProductListSelectedViewToBgColorConverter : IValueConverter
    {
        static Color activeColor;

        static ProductListSelectedViewToBgColorConverter()
        {
            // iOS and any unlisted platform share one color, while Android, UWP and WPF share the
            // other.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    activeColor = Color.FromHex("#40007AFF");
                    break;
                case Device.Android:
                    activeColor = Color.FromHex("#F5E8D5");
                    break;
                case Device.UWP:
                case Device.WPF:
                    activeColor = Color.FromHex("#F5E8D5");
                    break;
                default:
                    activeColor = Color.FromHex("#40007AFF");
                    break;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null layout yields null rather than a color.
            if (value == null)
                return null;

            if (value != null && !(value is ProductListPageViewModel.Layouts))
                throw new ArgumentException(string.Format("ProductListSelectedViewToBgColorConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di BriraRa.CatalogProductViewModel.Layouts", value.GetType(), value));

            // The parameter must be a string, and names match case-sensitively, so 'Card' or a
            // null parameter falls to the default branch.
            string stringSelectedView = (string)parameter;
            ProductListPageViewModel.Layouts currentSelectedView = (ProductListPageViewModel.Layouts)value;
            ProductListPageViewModel.Layouts selectedView = ProductListPageViewModel.Layouts.Card;

            switch (stringSelectedView)
            {
                case "card":
                    selectedView = ProductListPageViewModel.Layouts.Card;
                    break;
                case "list":
                    selectedView = ProductListPageViewModel.Layouts.List;
                    break;
                case "carousel":
                    selectedView = ProductListPageViewModel.Layouts.Carousel;
                    break;
                case "shoppingCart":
                    selectedView = ProductListPageViewModel.Layouts.ShoppingCart;
                    break;
                case "documentbrowser":
                    selectedView = ProductListPageViewModel.Layouts.DocumentBrowser;
                    break;
                // Unknown names map to Card, so a button with an unrecognised parameter lights up
                // together with the Card button.
                default:
                    selectedView = ProductListPageViewModel.Layouts.Card;
                    break;
            }



            // Example: with List selected, the button passing 'list' gets activeColor and the
            // button passing 'card' gets Transparent.
            if (selectedView == currentSelectedView)
                return activeColor;
            else
                return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
