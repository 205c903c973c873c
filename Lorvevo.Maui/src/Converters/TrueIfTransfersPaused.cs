/*
 * True when the transfer manager state is Paused or Disabled.
 */
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class TrueIfTransfersPaused : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, non-state values and every other state give false.
            return value is TransferManagerState state && (state == TransferManagerState.Paused || state == TransferManagerState.Disabled);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
