using System;
using System.Globalization;
using Xamarin.Forms;

namespace BriraRa.Forms.Converters
{
    /// <summary>
    /// The image of a product row from four bound values: the image, the image used when the first is empty,
    /// the box image and whether the product is reduced. A reduced product with a box image shows the box
    /// image. The chosen name is resolved in the catalogue folder as ProductImagePathToImageSourceConverter
    /// does, so a missing file gives its "not found" image.
    /// </summary>
    internal class ProductImageWithReductionBoxUrlConverter : IMultiValueConverter
    {
        static ProductImagePathToImageSourceConverter catalogImagePathToImageSourceConverter
            = new ProductImagePathToImageSourceConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string image = values[0] as string;
            string imageGes = values[1] as string;
            string boxImage = values[2] as string;
            bool isReduced = values[3] is bool reduced && reduced;

            if (isReduced && !string.IsNullOrEmpty(boxImage))
                image = boxImage;
            else if (string.IsNullOrEmpty(image))
                image = imageGes;

            return catalogImagePathToImageSourceConverter.Convert(image, typeof(string), null, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ProductImageWithReductionBoxUrlConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
