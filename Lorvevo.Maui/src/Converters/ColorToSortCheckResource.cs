/*
 * Maps a Color to an image file name by comparing it, in order, with the "CancelGray", "Gray" and
 * "OkColor" application resources and then with black and white, so the first match wins. Any
 * other color, a value that is not a Color, or null gives an empty string. ConvertBack ignores its
 * input and returns false, so the converter only works in the source-to-target direction.
 */
using Lorvevo.GestureRecognizers;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class ColorToSortCheckResource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // For any value that is not a Color, `as` leaves color null, and the method then
                // falls through to the empty-string result.
                Microsoft.Maui.Graphics.Color color = value as Microsoft.Maui.Graphics.Color;
                if (color != null)
                {
                    // Each lookup casts to Color, so each of these keys must exist in
                    // Application.Current.Resources and hold a Color. If two resources hold equal
                    // colors, the earlier branch wins.
                    if (color.Equals(((Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["CancelGray"])))
                    {
                        return "circle_light.png";
                    }
                    else if (color.Equals(((Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["Gray"])))
                    {
                        return "circle_dark.png";
                    }
                    else if (color.Equals(((Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["OkColor"])))
                    {
                        return "check_on_primary.png";
                    }
                    else if (color.Equals(Microsoft.Maui.Graphics.Colors.Black))
                    {
                        return "circle.png";
                    }
                    else if (color.Equals(Microsoft.Maui.Graphics.Colors.White))
                    {
                        return "circle_white.png";
                    }
                }
            }

            // An unmatched input gives an empty string rather than null.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
