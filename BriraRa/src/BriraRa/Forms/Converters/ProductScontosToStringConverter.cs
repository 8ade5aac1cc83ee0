/*
 * Formats the six discounts of a price list or a document line as one short label, such as "Sc.%
 * 10+5". Convert copies Sco1 to Sco6 into locals from whichever of the two types is bound, then
 * appends each non-zero one in order. A null value yields null, other types throw
 * ArgumentException, and ConvertBack always throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    internal class ProductScontosToStringConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives null. Listino and DocRig are the only accepted types.
            if (value == null)
                return null;

            if (value != null && !(value is BriraRa.Entities.Listino || value is BriraRa.Entities.DocRig))
                throw new ArgumentException(string.Format("ProductScontosToStringConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di BriraRa.Listino o BriraRa.DogRig", value.GetType(), value));

            string res = "";

            // The six locals start at 0, so a discount that is never copied counts as absent and
            // is skipped below.
            decimal sconto1 = 0;
            decimal sconto2 = 0;
            decimal sconto3 = 0;
            decimal sconto4 = 0;
            decimal sconto5 = 0;
            decimal sconto6 = 0;


            // Exact type checks are used here. A subclass passes the check above but shows an
            // empty string, because all six discounts stay 0.
            if (value.GetType() == typeof(BriraRa.Entities.Listino))
            {
                // Both branches copy the same six fields, so the formatting below does not depend
                // on which type was bound.
                BriraRa.Entities.Listino listino = (BriraRa.Entities.Listino)value;
                sconto1 = listino.Sco1;
                sconto2 = listino.Sco2;
                sconto3 = listino.Sco3;
                sconto4 = listino.Sco4;
                sconto5 = listino.Sco5;
                sconto6 = listino.Sco6;
            }

            else if (value.GetType() == typeof(BriraRa.Entities.DocRig))
            {
                BriraRa.Entities.DocRig riga = (BriraRa.Entities.DocRig)value;
                sconto1 = riga.Sco1;
                sconto2 = riga.Sco2;
                sconto3 = riga.Sco3;
                sconto4 = riga.Sco4;
                sconto5 = riga.Sco5;
                sconto6 = riga.Sco6;
            }

            // Non-zero discounts are joined with "+" and no spaces. The prefix comes only before
            // the first one. For example, Sco2=10, Sco3=5 gives "Sc.% 10+5". All zero gives "".
            if (sconto1!=0)
            {
                // Sco1 needs no test of res because it is always the first candidate. Each later
                // discount checks whether res is still empty to choose between the prefix and "+".
                res += string.Format("Sc.% {0}",sconto1);
            }
            if (sconto2 != 0)
            {
                // No sum gate is applied, so a negative discount is written too: Sco1=10 and
                // Sco2=-5 give "Sc.% 10+-5". Values use the current culture, not the culture
                // argument.
                res += string.Format("{0}{1}", string.IsNullOrEmpty(res) ? "Sc.% " : "+", sconto2);
            }
            if (sconto3 != 0)
            {
                res += string.Format("{0}{1}", string.IsNullOrEmpty(res) ? "Sc.% " : "+", sconto3);
            }
            if (sconto4 != 0)
            {
                res += string.Format("{0}{1}", string.IsNullOrEmpty(res) ? "Sc.% " : "+", sconto4);
            }
            if (sconto5 != 0)
            {
                res += string.Format("{0}{1}", string.IsNullOrEmpty(res) ? "Sc.% " : "+", sconto5);
            }
            if (sconto6 != 0)
            {
                res += string.Format("{0}{1}", string.IsNullOrEmpty(res) ? "Sc.% " : "+", sconto6);
            }






            // When all six are zero, this returns "" rather than null, so an empty label means no
            // discounts and null means no bound value.
            return res;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ProductScontosToStringConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
