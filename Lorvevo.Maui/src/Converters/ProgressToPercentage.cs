/*
 * Formats a double or float progress as a whole-number percentage.
 */
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    // Progression de 0 à 1 en "42%"
    public class ProgressToPercentage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double progress = value is double d ? d : value is float f ? f : 0;
            // For example, 0.4267 → 42.67 → 43%; out-of-range values are clamped first, so 1.3
            // shows 100%.
            return $"{(int)Math.Round(Math.Clamp(progress, 0, 1) * 100)}%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
