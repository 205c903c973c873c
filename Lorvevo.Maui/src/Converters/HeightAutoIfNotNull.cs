/*
 * Gives a grid row Auto height when the value is set, and zero height when it is null.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class HeightAutoIfNotNull : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-null value, even an empty string, yields Auto.
            return value != null ? GridLength.Auto : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
