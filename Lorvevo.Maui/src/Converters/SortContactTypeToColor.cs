/*
 * Colors one contact-sort option by comparing a ContactSortingType value with that option's string
 * parameter. The option matching the current sort gets the "OkColor" resource, and every other
 * option gets white under the dark theme and black otherwise. A value of another type, or a
 * missing or non-string parameter, gives an empty string, and ConvertBack returns false.
 */
using Lorvevo.GestureRecognizers;
using Lorvevo.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class SortContactTypeToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is ContactSortingType)
            {
                ContactSortingType sortingContactType = (ContactSortingType)value;

                if (parameter != null)
                {
                    string indicator = parameter as string;
                    if (indicator != null)
                    {
                        // Only "FIRST_NAME", "LAST_NAME" and "EMAIL" can match, each paired with
                        // one sorting type; any other parameter text always takes the non-selected
                        // color. The comparison is exact and case-sensitive.
                        if ((sortingContactType == ContactSortingType.FirstName && indicator.Equals("FIRST_NAME")) ||
                            (sortingContactType == ContactSortingType.LastName && indicator.Equals("LAST_NAME")) ||
                            (sortingContactType == ContactSortingType.Email && indicator.Equals("EMAIL")))
                        {
                            return (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["OkColor"];
                        }
                        else
                        {
                            // The theme is read on every call, so non-selected options contrast
                            // with the current background.
                            return ((Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark) ? Microsoft.Maui.Graphics.Colors.White : Microsoft.Maui.Graphics.Colors.Black);
                        }
                    }
                }
            }

            // Returned when value is null or not a ContactSortingType, or when parameter is null
            // or not a string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
