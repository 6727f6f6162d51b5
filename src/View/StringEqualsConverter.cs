using System;
using System.Globalization;
using System.Windows.Data;

namespace LormeLix.View
{
    /// <summary>
    /// True when the bound string equals ConverterParameter; for one-way bindings only.
    /// </summary>
    public class StringEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == parameter as string;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
