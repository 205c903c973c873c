/*
 * Upper-cases a string using the binding's culture.
 */
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class ToUpper : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Falls back to the current culture if none is given; non-string values give null.
            return (value as string)?.ToUpper(culture ?? System.Globalization.CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
