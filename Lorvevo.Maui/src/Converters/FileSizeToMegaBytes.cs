/*
 * Shows a byte count as megabytes with the localized unit.
 */
using Lorvevo.Core.Resources;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class FileSizeToMegaBytes : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Accepts long or int; any other type counts as 0 bytes.
            long size = value is long l ? l : value is int i ? i : 0;
            // For example, 1,572,864 bytes / 1,048,576 = 1.5, shown as "1.5" plus the unit.
            return $"{Math.Round(size / (1024d * 1024d), 2)} {CommonStrings.media_details_file_size_mb}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
