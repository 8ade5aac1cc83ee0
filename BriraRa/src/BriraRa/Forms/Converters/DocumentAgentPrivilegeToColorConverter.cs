/*
 * Turns a bool lock flag into a background Color: an unlocked block (false or null) gets a light
 * gray, and a locked one keeps Color.Default.
 */
using System;
using System.Globalization;
using BriraRa.Forms;
using Xamarin.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// Converter che restituisce il colore di sfondo per il Blocco Testata/Righe dell'agente.
    /// </summary>
    public class DocumentAgentPrivilegeToColorConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as not locked; a non-bool value throws on the cast.
            bool bloccato = value == null ? false : (bool)value;
            Color res = Color.Default;

            if (!bloccato)
            {
                res = Color.FromHex("#eaeaea");
            }

            return res;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack throws, so only one-way bindings work.
            throw new NotImplementedException();
        }
    }
}
