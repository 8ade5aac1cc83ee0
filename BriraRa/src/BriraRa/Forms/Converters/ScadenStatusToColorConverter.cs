using System;
using System.Globalization;
using Xamarin.Forms;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// Converter che consente di impostare il colore di sfondo dei 
    /// </summary>
    public class ScadenStatusToColorConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BriraRa.Entities.Scaden scaden = value as BriraRa.Entities.Scaden;

            if (value != null && scaden == null)
                throw new ArgumentException(string.Format("ScadenStatusToColorConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di Scaden", value.GetType(), value));

            // Setto il colore di default (alternato).
            Color res = Color.Default;

            // Valuto lo status.
            if (scaden != null)
            {
                // Order sets priority: Aut, then Ins or an overdue RD, then any other overdue
                // item. The comparison is by date only, so an item due today is not overdue.
                if (scaden.Aut)
                {
                    // Arancio, scandenza automezzo scaduta.
                    res = Color.FromRgb(239, 128, 0);
                }
                else if (scaden.Ins || (scaden.Tipo == (byte)BriraRa.Constants.TipoScaden.RD && scaden.DataScad < DateTime.Now.Date))
                {
                    // Arancio-Rosso, scandenza inserita o scaduta.
                    res = Color.FromRgb(255, 80, 0);
                }
                else if (scaden.DataScad < DateTime.Now.Date)
                {
                    // Giallo, scandenza scaduta.
                    res = Color.FromRgb(255, 255, 179);
                }
            }

            return res;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ScadenStatusToColorConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
