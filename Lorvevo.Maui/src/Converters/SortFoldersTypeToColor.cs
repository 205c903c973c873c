/*
 * Colors one folder-sort option by comparing a FoldersSorting value with that option's string
 * parameter. The option matching the current sort gets the "OkColor" resource, and every other
 * option gets white under the dark theme and black otherwise. A value of another type, or a
 * missing or non-string parameter, gives an empty string, and ConvertBack returns false.
 */
using Lorvevo.GestureRecognizers;
using Lorvevo.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class SortFoldersTypeToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is FoldersSorting)
            {
                FoldersSorting sortingFolderType = (FoldersSorting)value;

                if (parameter != null)
                {
                    string indicator = parameter as string;
                    if (indicator != null)
                    {
                        // Only "CUSTOM", "CREATION_DATE" and "NAME" can match, each paired with
                        // one sorting value; any other text always takes the non-selected color.
                        // The comparison is case-sensitive.
                        if ((sortingFolderType == FoldersSorting.Custom && indicator.Equals("CUSTOM")) ||
                            (sortingFolderType == FoldersSorting.CreationDate && indicator.Equals("CREATION_DATE")) ||
                            (sortingFolderType == FoldersSorting.Name && indicator.Equals("NAME")))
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

            // Returned when value is null or not a FoldersSorting, or when parameter is null or
            // not a string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
