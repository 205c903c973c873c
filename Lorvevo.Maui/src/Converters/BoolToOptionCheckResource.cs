/*
 * Picks an option image: the primary check for true, otherwise an empty circle matched to the
 * theme.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class BoolToOptionCheckResource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool b && b)
            {
                return "check_on_primary.png";
            }

            // With no current Application the theme test is false, so the light-theme circle.png
            // is used.
            return Microsoft.Maui.Controls.Application.Current?.RequestedTheme == AppTheme.Dark ? "circle_white.png" : "circle.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
