using System;
using System.Globalization;
using Xamarin.Forms;

namespace One.Forms.Converters
{
    /// <summary>
    /// A number shown with the format given to the constructor, and the text read back as a decimal
    /// (an empty text gives 0). A parameter, e.g. "€", is put before the number.
    /// </summary>
    public class DecimalToStringConverter : IValueConverter
    {
        private readonly string format;

        public DecimalToStringConverter(string format)
        {
            this.format = format;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "";
            var text = System.Convert.ToDecimal(value, culture).ToString(format, culture);
            return parameter is string prefix && prefix.Length > 0 ? $"{prefix} {text}" : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (value as string ?? "").Trim();
            if (parameter is string prefix && prefix.Length > 0 && text.StartsWith(prefix))
                text = text.Substring(prefix.Length).Trim();
            var number = text.Length == 0 ? 0m : decimal.Parse(text, NumberStyles.Number, culture);
            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            return type == typeof(object) || type == typeof(string) ? (object)number : System.Convert.ChangeType(number, type, culture);
        }
    }

    /// <summary>
    /// An amount with the application's money format.
    /// </summary>
    public class MoneyToStringConverter : DecimalToStringConverter
    {
        public MoneyToStringConverter() : base(OneApp.Current.MoneyDisplayFormat)
        {
        }
    }

    /// <summary>
    /// A price with the application's price format.
    /// </summary>
    public class PriceToStringConverter : DecimalToStringConverter
    {
        public PriceToStringConverter() : base(OneApp.Current.PriceDisplayFormat)
        {
        }
    }

    /// <summary>
    /// A short as text and back; an empty text gives null.
    /// </summary>
    public class Int16ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null ? "" : System.Convert.ToString(value, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (value as string ?? "").Trim();
            if (text.Length == 0)
                return Nullable.GetUnderlyingType(targetType) != null ? null : (object)(short)0;
            return short.TryParse(text, NumberStyles.Integer, culture, out var number) ? number : (object)null;
        }
    }

    /// <summary>
    /// A number different from zero is shown in red.
    /// </summary>
    public class DecimalToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToDecimal(value, culture) != 0 ? Color.Red : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A font size given as a number or as the name of a NamedSize (e.g. "Default", "Small").
    /// </summary>
    public class FontSizeToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case double size:
                    return size;
                case NamedSize namedSize:
                    return Device.GetNamedSize(namedSize, typeof(Label));
                default:
                    var text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                    if (Enum.TryParse(text, true, out NamedSize named))
                        return Device.GetNamedSize(named, typeof(Label));
                    return double.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
