/*
 * Colors an available quantity: positive and negative quantities get two fixed RGB colors, and
 * exactly zero keeps Color.Default.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    internal class ProductDisponibilitaToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color res = Color.Default;
            // The value must be a boxed decimal; null or any other type throws on this cast.
            decimal qtyDisp = (decimal)value;
            

            if (qtyDisp>0)
            {
                res = Color.FromRgb(29, 128, 4);
            }
            else if (qtyDisp<0)
            {
                res = Color.FromRgb(128, 41, 4);
            }
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ProductDisponibilitaToColorConverter: non è possibile eseguire la conversione opposta");
        }
    }
}
