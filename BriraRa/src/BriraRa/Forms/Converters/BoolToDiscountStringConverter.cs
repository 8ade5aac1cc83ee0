/*
 * Turns a bool into one of two configurable strings for display.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// DiscountedString for true, NotDiscountedString for false or any other value.
    /// </summary>
    internal class BoolToDiscountStringConverter : IValueConverter
    {
        public string NotDiscountedString { get; set; }

        public string DiscountedString { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives DiscountedString. Null, false or a value of any other type
            // give NotDiscountedString.
            return value is bool discounted && discounted ? DiscountedString : NotDiscountedString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting back always throws.
            throw new NotSupportedException("BoolToDiscountStringConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
