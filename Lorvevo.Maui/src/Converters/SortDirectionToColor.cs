/*
 * Colors the ascending or descending option of a sort control. The option named by the "ASC" or
 * "DESC" parameter gets the "OkColor" resource when it equals the SortDirection value, and
 * otherwise gets white under the dark theme and black otherwise. Bad input gives an empty string,
 * and ConvertBack returns false.
 */
using Lorvevo.GestureRecognizers;
using Lorvevo.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class SortDirectionToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is SortDirection)
            {
                SortDirection sortDirection = (SortDirection)value;

                if (parameter != null)
                {
                    string indicator = parameter as string;
                    if (indicator != null)
                    {
                        // The parameter comparison is exact and case-sensitive, so any other text
                        // always gets the non-selected color.
                        if ((sortDirection == SortDirection.Ascending && indicator.Equals("ASC")) || (sortDirection == SortDirection.Descending && indicator.Equals("DESC")))
                        {
                            return (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["OkColor"];
                        }
                        else
                        {
                            return ((Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark) ? Microsoft.Maui.Graphics.Colors.White : Microsoft.Maui.Graphics.Colors.Black);
                        }
                    }
                }
            }

            // Returned when value is null or not a SortDirection, or when parameter is null or not
            // a string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
