/*
 * Labels the sync connectivity setting with localized text.
 */
using Lorvevo.Core.Resources;
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class ConnectivityEnumToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ConnectivityEnum connectivity)
            {
                // Every value other than WifiOnly shows the Wi-Fi/4G text.
                return connectivity == ConnectivityEnum.WifiOnly ? CommonStrings.sync_settings_wifi_only : CommonStrings.sync_settings_wifi_4G;
            }

            // Non-enum values give an empty label.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always returns WifiOnly, whatever the displayed text.
            return ConnectivityEnum.WifiOnly;
        }
    }
}
