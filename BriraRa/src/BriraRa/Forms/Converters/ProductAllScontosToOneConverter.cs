/*
 * Turns a bound article into one label listing the non-zero discounts of its default price list,
 * such as "Sc. 10% + 5%". Convert reads Sco1 to Sco6 of DefaultListino in order and appends each
 * non-zero one. It returns null for a null article and throws ArgumentException for any other
 * type. ConvertBack always throws NotSupportedException, so the converter works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// The parameter and culture arguments are never read, and string.Format uses the current
    /// culture when it writes each discount.
    /// </summary>
    internal class ProductAllScontosToOneConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null article returns null rather than an empty string.
            if (value == null)
                return null;

            // The is test also accepts subclasses of Articolo. Any other type throws, and the
            // message carries the type name and the ToString text of the value.
            if (value != null && !(value is BriraRa.Entities.Articolo))
                throw new ArgumentException(string.Format("ProductAllScontosToOneConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di BriraRa.Articolo", value.GetType(), value));

            BriraRa.Entities.Articolo articolo = (BriraRa.Entities.Articolo)value;

            string res = "";
            // first stays true until a discount has been written, and it decides whether the next
            // one gets the "Sc. " prefix or the " + " separator.
            bool first = true;
            // The six discounts are summed only as a gate. If they cancel to zero or below, for
            // example 10 and -10, nothing is shown even though individual values are non-zero.
            if (articolo.DefaultListino.Sco1 + articolo.DefaultListino.Sco2 + articolo.DefaultListino.Sco3 + articolo.DefaultListino.Sco4 + articolo.DefaultListino.Sco5 + articolo.DefaultListino.Sco6 > 0)
            {
                // Each non-zero discount is appended in order 1 to 6. The first one carries the
                // "Sc." prefix, and later ones are joined with " + ". For example, Sco1=0,
                // Sco2=10, Sco4=5 gives "Sc. 10% + 5%".
                if (articolo.DefaultListino.Sco1 != 0)
                {
                    res += string.Format("Sc. {0}%", articolo.DefaultListino.Sco1);
                    first = false;
                }
                if (articolo.DefaultListino.Sco2 != 0)
                {
                    // Sco2 through Sco6 repeat this test, so the prefix lands on whichever
                    // non-zero discount comes first. For example, it lands on Sco3 when Sco1 and
                    // Sco2 are zero.
                    if (first)
                    {
                        first = false;
                        res += string.Format("Sc. {0}%", articolo.DefaultListino.Sco2);
                    }
                    else
                        res += string.Format(" + {0}%", articolo.DefaultListino.Sco2);
                }
                if (articolo.DefaultListino.Sco3 != 0)
                {
                    if (first)
                    {
                        first = false;
                        res += string.Format("Sc. {0}%", articolo.DefaultListino.Sco3);
                    }
                    else
                        res += string.Format(" + {0}%", articolo.DefaultListino.Sco3);
                }
                if (articolo.DefaultListino.Sco4 != 0)
                {
                    if (first)
                    {
                        first = false;
                        res += string.Format("Sc. {0}%", articolo.DefaultListino.Sco4);
                    }
                    else
                        res += string.Format(" + {0}%", articolo.DefaultListino.Sco4);
                }
                if (articolo.DefaultListino.Sco5 != 0)
                {
                    if (first)
                    {
                        first = false;
                        res += string.Format("Sc. {0}%", articolo.DefaultListino.Sco5);
                    }
                    else
                        res += string.Format(" + {0}%", articolo.DefaultListino.Sco5);
                }
                if (articolo.DefaultListino.Sco6 != 0)
                {
                    if (first)
                    {
                        first = false;
                        res += string.Format("Sc. {0}%", articolo.DefaultListino.Sco6);
                    }
                    else
                        res += string.Format(" + {0}%", articolo.DefaultListino.Sco6);
                }

            }
            // When the sum gate fails, this is "" rather than null. A single negative value can
            // still appear: Sco1=10 and Sco2=-5 sum to 5 and give "Sc. 10% + -5%".
            return res;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A two-way binding that pushes a value back ends here with an exception.
            throw new NotSupportedException("ProductAllScontosToOneConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
