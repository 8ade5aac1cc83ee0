/*
 * Decides whether a DocRig's unit of measure is shown: true only when CodUm differs from CodUmMag,
 * false for null or for matching units.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// Converter che consente di censurare la visulizzazione del CodUm in prodotto (per ritornante), se i CodUm sono gli stessi.
    /// </summary>
    internal class ProductCodUmVisibility : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;

            // Any non-null value that is neither a DocRig nor a type derived from it throws here.
            if (value != null && !(value is BriraRa.Entities.DocRig))
                throw new ArgumentException(string.Format("ProductCodUmVisibility non può essere bindinato con '{0}' ma ad una istanza di BriraRa.DogRig", value.GetType(), value));

            // The exact-type test means an instance of a type derived from DocRig passes the check
            // above but falls through to false.
            if (value.GetType() == typeof(BriraRa.Entities.DocRig))
            {
                BriraRa.Entities.DocRig riga = (BriraRa.Entities.DocRig)value;
                return ((riga.CodUm == riga.CodUmMag) ? false : true);
            }

            return false;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ProductCodUmVisibility: non è possibile eseguire la conversione opposta");
        }
    }
}
