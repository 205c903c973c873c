/*
 * True while transfers are active or about to start.
 */
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class TrueIfTransfersGoing : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Waiting counts as active here, together with Working, InProgress, Looking and
            // Synchronizing; Paused, Disabled and other states give false.
            return value is TransferManagerState state && (state == TransferManagerState.Working || state == TransferManagerState.InProgress ||
                state == TransferManagerState.Looking || state == TransferManagerState.Waiting || state == TransferManagerState.Synchronizing);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
