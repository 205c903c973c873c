/*
 * Colors the ascending or descending option for media sorting from a CurrentMediaSorting value and
 * an "ASC" or "DESC" parameter. A Custom sorting type overrides the direction and dims both
 * options. Otherwise the option matching SortingDirection gets "OkColor", and the other option
 * gets white under the dark theme and black otherwise. Bad input gives an empty string, and
 * ConvertBack returns false.
 */
using Lorvevo.GestureRecognizers;
using Lorvevo.Services;
using Lorvevo.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class SortMediaDirectionToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The pattern both checks the type and casts, so any other value type falls
                // through to the empty string.
                if (value is CurrentMediaSorting currentSorting)
                {
                    if (parameter != null)
                    {
                        string indicator = parameter as string;
                        if (indicator != null)
                        {
                            // This check runs before the direction test, so under Custom neither
                            // "ASC" nor "DESC" is highlighted, whatever SortingDirection holds.
                            // Both options get "Gray" under the dark theme and "CancelGray"
                            // otherwise.
                            if (currentSorting.SortingType == MediaSorting.Custom)
                            {
                                return (Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark ? (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["Gray"] : (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["CancelGray"]);
                            }
                            else if ((currentSorting.SortingDirection == SortDirection.Ascending && indicator.Equals("ASC")) || (currentSorting.SortingDirection == SortDirection.Descending && indicator.Equals("DESC")))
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
            }

            // Returned when value is null or not a CurrentMediaSorting, or when parameter is null
            // or not a string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
