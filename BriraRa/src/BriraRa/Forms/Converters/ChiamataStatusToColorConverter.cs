/*
 * Maps a Chiamata's Stato to a background Color for bindings: Convert rejects any non-null value
 * that is not a Chiamata, then hands off to the static GetColor, which code can also call
 * directly.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// Converter che consente di impostare il colore di sfondo dei 
    /// </summary>
    public class ChiamataStatusToColorConverter : IValueConverter
    {
        /// <inheritdoc />
        public static Color GetColor(object value)
        {
            // Transparent is the result for a null or non-Chiamata value and for any Stato outside
            // the three handled states.
            Color res = Color.Transparent;

            BriraRa.Entities.Chiamata chiamata = value as BriraRa.Entities.Chiamata;

            // Stato is compared against the StatiChiamata values cast to byte.
            switch (chiamata?.Stato)
            {
                // Aperta gives green, Sospesa orange and Chiusa gray; a null chiamata makes the
                // switch value null, so no case matches.
                case (byte)BriraRa.Constants.StatiChiamata.Aperta:
                    res = Color.Green;
                    break;
                case (byte)BriraRa.Constants.StatiChiamata.Sospesa:
                    res = Color.Orange;
                    break;
                case (byte)BriraRa.Constants.StatiChiamata.Chiusa:
                    res = Color.Gray;
                    break;
            }

            return res;
        }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BriraRa.Entities.Chiamata chiamata = value as BriraRa.Entities.Chiamata;

            // Null passes through to GetColor and yields Transparent; any other value that is not
            // a Chiamata throws.
            if (value != null && chiamata == null)
                throw new ArgumentException(string.Format("ChiamataStatusToColorConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di Chiamata", value.GetType(), value));

            return GetColor(chiamata);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ChiamataStatusToColorConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
