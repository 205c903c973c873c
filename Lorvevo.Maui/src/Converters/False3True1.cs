/*
 * Chooses a column span for a bound flag.
 */
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    // ColumnSpan : 1 colonne si vrai, 3 sinon
    public class False3True1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and non-bool values count as false and span 3 columns.
            return value is bool b && b ? 1 : 3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
