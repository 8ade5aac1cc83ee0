using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace One.Forms.Converters
{
    /// <summary>
    /// true for false and false for true, both ways.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>
    /// true when the value is not null.
    /// </summary>
    public class NotNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// true when the value is neither null, an empty string nor a zero number.
    /// </summary>
    public class NotZeroOrEmptyStringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !IsZeroOrEmpty(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        internal static bool IsZeroOrEmpty(object value)
        {
            switch (value)
            {
                case null:
                    return true;
                case string text:
                    return text.Trim().Length == 0;
                case IConvertible number when !(value is bool) && !(value is DateTime) && !(value is char):
                    return number.ToDecimal(CultureInfo.InvariantCulture) == 0;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// true when the value is null, an empty string or a zero number.
    /// </summary>
    public class ZeroOrEmptyStringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => NotZeroOrEmptyStringToBoolConverter.IsZeroOrEmpty(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// true when at least one of the bound values is true.
    /// </summary>
    public class OneTrueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values != null && values.Any(value => value is bool b && b);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The parameter holds two image names separated by a space: the first for true, the second for
    /// false.
    /// </summary>
    public class BoolToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var images = (parameter as string ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var image = value is bool b && b ? images.FirstOrDefault() : images.Skip(1).FirstOrDefault();
            return image == null ? null : ImageSource.FromFile(image);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
