/*
 * True only for a Media whose type is Video; null and other objects give false.
 */
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class MediaIsVideo : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Media media && media.MediaType == MediaType.Video;
        }

        /// <summary>
        /// One-way only; ConvertBack yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
