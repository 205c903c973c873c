/*
 * Sizes a grid row to fit a list, one row per item.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    // Hauteur d'une liste à lignes de ROW_HEIGHT (GenericPickerPopupPage)
    public class ItemsToGridRowHeight : IValueConverter
    {
        public const double ROW_HEIGHT = 50;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Four items give 4 × 50 = 200; null or a non-collection gives height 0.
            return new GridLength((value is System.Collections.ICollection list ? list.Count : 0) * ROW_HEIGHT);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
