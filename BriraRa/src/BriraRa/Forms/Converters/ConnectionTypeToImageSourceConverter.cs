/*
 * Turns a ConnectionTypes value into the file name of the icon to show, returned as a plain
 * string; the reverse conversion is not supported.
 */
using System;
using System.Globalization;
using One.Common.Constants;
using BriraRa.Forms;
using Xamarin.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// Converter che genera l'ImageSource da utilizzare per il Tipo di Connessione.
    /// </summary>
    public class ConnectionTypeToImageSourceConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null value that is not a ConnectionTypes throws here, before the cast below.
            if (value != null && !(value is ConnectionTypes))
                throw new ArgumentException(string.Format("ConnectionTypeImageSourceConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di ConnectionTypes", value.GetType(), value));

            ConnectionTypes connectionType = (ConnectionTypes)value;

            switch (connectionType)
            {
                case ConnectionTypes.Local:
                    return "Lan.png";
                case ConnectionTypes.Remote:
                    return "Internet.png";
                // Undefined and any value outside the named members fall through to Warning.png,
                // so an enum member with no case of its own shows the warning icon.
                case ConnectionTypes.Undefined:
                default:
                    return "Warning.png";
            }
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ConnectionTypeImageSourceConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
