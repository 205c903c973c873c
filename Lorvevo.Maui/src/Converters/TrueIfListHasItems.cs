using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    /// <summary>
    /// True when a collection has at least one item; null and non-collections give false.
    /// </summary>
    public class TrueIfListHasItems : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Uses Count, so only ICollection values qualify.
            return value is System.Collections.ICollection list && list.Count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
