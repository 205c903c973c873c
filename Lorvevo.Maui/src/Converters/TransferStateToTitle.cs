/*
 * Maps the transfer manager state to a localized section title.
 */
using Lorvevo.Core.Resources;
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class TransferStateToTitle : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TransferManagerState state)
            {
                switch (state)
                {
                    // Paused and Disabled share the paused title.
                    case TransferManagerState.Paused:
                    case TransferManagerState.Disabled:
                        return CommonStrings.transfer_paused_title;
                    case TransferManagerState.Waiting:
                        return CommonStrings.transfer_waiting_title;
                    // These four active states share the transferring title, while Waiting has its
                    // own title.
                    case TransferManagerState.Working:
                    case TransferManagerState.InProgress:
                    case TransferManagerState.Looking:
                    case TransferManagerState.Synchronizing:
                        return CommonStrings.transfer_transferring_title;
                }
            }

            // Any other state, null, or non-state value gets the generic transfer title.
            return CommonStrings.transfer_title;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
