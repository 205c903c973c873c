using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    // Marge d'un popup posé en bas de l'écran : au-dessus de la barre de navigation
    public class SafeAreaToPopupMargin : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Without a bound Thickness, UtilsMobile.SafeAreaInsets is used.
            var insets = value is Microsoft.Maui.Thickness thickness ? thickness : UtilsMobile.SafeAreaInsets;
            // The left, right and bottom insets are kept; the top is 0 because the popup sits at
            // the bottom.
            return new Microsoft.Maui.Thickness(insets.Left, 0, insets.Right, insets.Bottom);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
