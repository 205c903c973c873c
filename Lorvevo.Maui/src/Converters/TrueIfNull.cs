using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    /// <summary>
    /// True only for null.
    /// </summary>
    public class TrueIfNull : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null;
        }

        /// <summary>
        /// One-way only; ConvertBack yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
