/*
 * Passes a bool through unchanged in both directions, so a binding can use it two-way; a null or
 * non-bool value throws on the unboxing cast.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    internal class ProductCellComandsToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value;
        }
    }
}
