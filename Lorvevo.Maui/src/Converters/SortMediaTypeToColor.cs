/*
 * Colors a sort option: OkColor when the current sorting matches the option named by the converter
 * parameter, and otherwise the theme's plain text color.
 */
using Lorvevo.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class SortMediaTypeToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MediaSorting sortingType && parameter is string indicator)
            {
                // Each indicator must equal its enum name exactly (ordinal and case-sensitive),
                // e.g. ImportDate matches only "IMPORT_DATE".
                if ((sortingType == MediaSorting.Custom && indicator.Equals("CUSTOM")) ||
                    (sortingType == MediaSorting.Name && indicator.Equals("NAME")) ||
                    (sortingType == MediaSorting.ShootingDate && indicator.Equals("SHOOTING_DATE")) ||
                    (sortingType == MediaSorting.ImportDate && indicator.Equals("IMPORT_DATE")))
                {
                    return (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["OkColor"];
                }

                // An option that is not selected is white in the dark theme and black otherwise.
                return ((Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark) ? Microsoft.Maui.Graphics.Colors.White : Microsoft.Maui.Graphics.Colors.Black);
            }

            // A non-MediaSorting value or a non-string parameter returns an empty string instead
            // of a color.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack always returns false.
            return false;
        }
    }
}
