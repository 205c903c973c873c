/*
 * Gives a height of FOOTER_HEIGHT for true and 0 for anything else, so the footer collapses.
 */
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class BoolToFooterHeight : IValueConverter
    {
        /// <summary>
        /// Returned as a double, the type expected by height properties.
        /// </summary>
        public const double FOOTER_HEIGHT = 60;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool b && b ? FOOTER_HEIGHT : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
