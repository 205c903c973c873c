/*
 * Picks the white upload or download icon for a transfer type.
 */
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class TransferTypeToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TransferType type)
            {
                // Every type other than Upload gets the download icon.
                return type == TransferType.Upload ? "upload_white.png" : "download_white.png";
            }

            // Non-TransferType values give no image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
