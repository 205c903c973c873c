/*
 * Builds a margin that keeps content above the bottom safe-area inset.
 */
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class SafeAreaToBottomMargin : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a Thickness falls back to the app-wide insets in UtilsMobile.
            var insets = value is Microsoft.Maui.Thickness thickness ? thickness : UtilsMobile.SafeAreaInsets;
            // Only the bottom inset is used; the left, top and right margins are 0.
            return new Microsoft.Maui.Thickness(0, 0, 0, insets.Bottom);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
