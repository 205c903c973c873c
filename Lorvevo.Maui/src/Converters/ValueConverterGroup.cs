/*
 * Chains the listed converters, feeding each result into the next.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvevo.Converters
{
    // Enchaîne les convertisseurs déclarés dans l'ordre (et en sens inverse pour ConvertBack)
    public class ValueConverterGroup : List<IValueConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, [Negate, BoolToOffOnText] turns true into false and then into the
            // localized "off".
            return this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converters run in reverse order so that the last one added is undone first;
            // Enumerable.Reverse leaves the list unchanged.
            return Enumerable.Reverse(this).Aggregate(value, (current, converter) => converter.ConvertBack(current, targetType, parameter, culture));
        }
    }
}
