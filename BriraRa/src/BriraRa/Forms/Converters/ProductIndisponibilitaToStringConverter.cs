/*
 * Shows an unavailable quantity bound as a decimal. Null, or any value up to zero, displays
 * "n.d.", and a positive value displays its plain text. Any other type throws ArgumentException,
 * and ConvertBack always throws NotSupportedException.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace BriraRa.Forms.Converters
{
    internal class ProductIndisponibilitaToStringConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && !(value is decimal))
                throw new ArgumentException(string.Format("ProductIndisponibilitaToStringConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di System.decimal", value.GetType(), value));

            // Null counts as zero here, so it always ends at "n.d." and never reaches
            // value.ToString().
            decimal indispUm = value == null ? 0 : (decimal)value;
            // Zero or negative values show "n.d.". Others use the decimal's default ToString, with
            // no quantity format applied.
            return (indispUm <= 0 ? "n.d." : value.ToString());
        }
        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ProductIndisponibilitaToStringConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
