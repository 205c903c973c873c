/*
 * Inverts a bool in both directions for two-way bindings.
 */
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class Negate : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and non-bool values count as false, so they convert to true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Uses the same inversion, so Convert followed by ConvertBack gives back the original
            // bool.
            return !(value is bool b && b);
        }
    }
}
