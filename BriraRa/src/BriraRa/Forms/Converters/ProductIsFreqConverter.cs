/*
 * Chooses the star icon for a product's frequent flag: false gives the plain star, true the
 * favourite star.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    internal class ProductIsFreqConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UWP needs the Assets\Images folder in the path, while other platforms take the bare
            // file name.
            if (Device.RuntimePlatform == Device.UWP)
            {
                // A null value throws on the unboxing cast.
                if (!(bool)value)
                    return @"Assets\Images\Star.png";
                else
                    return @"Assets\Images\StarFavourite.png";
            }
            else
            {
                if (!(bool)value)
                    return value = "Star.png";
                else
                    return value = "StarFavourite.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
