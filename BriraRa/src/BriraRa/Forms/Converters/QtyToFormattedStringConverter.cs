/*
 * A DecimalToStringConverter fixed to the app's QtyDisplayFormat, read once when the converter is
 * constructed.
 */
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    internal class QtyToFormattedStringConverter : One.Forms.Converters.DecimalToStringConverter
    {
        public QtyToFormattedStringConverter() : base(Application.Current.QtyDisplayFormat)
        {
        }
    }
}
