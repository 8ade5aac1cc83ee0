using System;
using System.Globalization;
using Xamarin.Forms;
using BriraRa.Entities;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// The description of a cart line: the article's description with the quantity and unit of the document,
    /// e.g. "Vite M6 (12 PZ)". Any other value gives null.
    /// </summary>
    internal class CartDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is CartItem cartItem))
                return null;

            return string.Format("{0} ({1} {2})", cartItem.Des, cartItem.QtaDoc.ToString(Application.Current.QtyDisplayFormat), cartItem.CodUmDoc);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("CartDescriptionConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
