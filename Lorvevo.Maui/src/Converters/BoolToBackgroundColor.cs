/*
 * Gives the OkColor application resource for true and transparent for false, null or non-bool
 * values.
 */
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class BoolToBackgroundColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool b && b ? (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["OkColor"] : Microsoft.Maui.Graphics.Colors.Transparent;
        }

        /// <summary>
        /// Converting back is not supported and always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
