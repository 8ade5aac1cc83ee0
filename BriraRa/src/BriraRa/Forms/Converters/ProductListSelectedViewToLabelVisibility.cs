/*
 * Returns an int rather than a bool: 0 when the layout is ShoppingCart and 16 for every other
 * layout.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms.Converters
{
    internal class ProductListSelectedViewToLabelVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null layout yields null.
            if (value == null)
                return null;

            if (value != null && !(value is ProductListPageViewModel.Layouts))
                throw new ArgumentException(string.Format("ProductListSelectedViewToLabelVisibility non può essere bindinato con '{0}:{1}' ma ad una istanza di BriraRa.CatalogProductViewModel.Layouts", value.GetType(), value));

            if ((ProductListPageViewModel.Layouts)value == ProductListPageViewModel.Layouts.ShoppingCart)
                return 0;
            else
                return 16;
        }

        /// <summary>
        /// ConvertBack throws, so the binding must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
