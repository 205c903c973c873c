using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    /// <summary>
    /// True only for a non-empty string; non-string values become null through "as" and give false.
    /// </summary>
    public class FalseIsNullOrEmpty : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
