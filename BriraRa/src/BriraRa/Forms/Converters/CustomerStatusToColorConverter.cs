/*
 * Picks a background Color for an Anag from two flags on its Scaden: Transparent for a null
 * customer or when no flag is set, otherwise red or purple.
 */
using System;
using System.Globalization;
using BriraRa.Forms;
using Xamarin.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// Converter che consente di impostare il colore di sfondo dei 
    /// </summary>
    public class CustomerStatusToColorConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BriraRa.Entities.Anag customer = value as BriraRa.Entities.Anag;

            if (value != null && customer == null)
                throw new ArgumentException(string.Format("CustomerStatusToColorConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di Anag", value.GetType(), value));

            // Transparent stays as the result when neither flag is set.
            Color res = Color.Transparent;

            // A null customer skips both checks and stays Transparent.
            if (customer != null)
            {
                if (customer.Scaden.HasInsolutiOrRDScadute)
                    res = Color.Red;

                // This check runs after the red one and is not an else, so when both flags are
                // true the result is Purple.
                if (customer.Scaden.HasScadenze)
                    res = Color.Purple;
            }

            return res;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("CustomerStatusToColorConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
