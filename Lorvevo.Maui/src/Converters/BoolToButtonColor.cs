/*
 * Colors a button: OkColor when the value is true, a theme-dependent disabled color otherwise.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class BoolToButtonColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool b && b)
            {
                return (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["OkColor"];
            }

            // A Dark requested theme uses DisabledOkColorDark; Light or Unspecified uses
            // DisabledOkColor. Non-bool and null values also land here.
            return (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources[Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark ? "DisabledOkColorDark" : "DisabledOkColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
