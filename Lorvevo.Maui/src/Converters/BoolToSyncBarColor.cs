/*
 * Colors the sync bar with the OkColor resource for true and the Gray resource otherwise.
 */
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class BoolToSyncBarColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-bool and null values count as false and pick Gray.
            return (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources[value is bool b && b ? "OkColor" : "Gray"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
