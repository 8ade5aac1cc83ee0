using System;
using System.Globalization;
using Xamarin.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// The badge of a product row from two bound values: whether the badge is shown and its image. Without an
    /// image the lots badge is used, from the Assets folder on UWP and by bare file name elsewhere, as the
    /// product cells set it. A hidden badge gives null.
    /// </summary>
    internal class SupplierBadgeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is bool isShown && isShown))
                return null;

            string image = values[1] as string;

            if (string.IsNullOrEmpty(image))
                image = Device.RuntimePlatform == Device.UWP ? @"Assets\Images\BadgeLotti.png" : "BadgeLotti.png";

            return ImageSource.FromFile(image);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("SupplierBadgeConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
