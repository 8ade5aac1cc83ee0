/*
 * Formats an available quantity for display: zero or less shows n.d., values above the configured
 * ShowDispLimit are capped as ' > limit', and the rest use QtyDisplayFormat.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    internal class ProductDisponibilitaToStringConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes this check and is treated as zero availability below.
            if (value != null && !(value is decimal))
                throw new ArgumentException(string.Format("ProductDisponibilitaToStringConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di System.decimal", value.GetType(), value));

            decimal dispUm = value == null ? 0m : (decimal)value;
            string resultString;
            // Negative stock is shown the same way as zero.
            if (dispUm <= 0)
                resultString = "n.d.";
            else
            {
                // A limit of zero or less turns the cap off. With a limit of 100, a quantity of
                // 250 gives ' > 100', while 100 itself is formatted normally because the test is
                // strictly greater.
                int limitValue = Application.Current.Options.ShowDispLimit;
                if (limitValue > 0 && dispUm > limitValue)
                    resultString = $" > {limitValue}";
                else
                    resultString = dispUm.ToString(Application.Current.QtyDisplayFormat);
            }

            return resultString;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ProductDisponibilitaToStringConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
