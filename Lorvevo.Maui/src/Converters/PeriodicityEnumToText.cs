/*
 * Turns a PeriodicityEnum value into its localized sync-setting label from CommonStrings. Null, a
 * value of another type, or an unlisted member gives an empty string.
 */
using Lorvevo.Core.Resources;
using Lorvevo.GestureRecognizers;
using Lorvevo.Models.Database;
using Lorvevo.ViewModels;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class PeriodicityEnumToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is PeriodicityEnum)
            {
                switch ((PeriodicityEnum)value)
                {
                    case PeriodicityEnum.AUTO:
                        return CommonStrings.sync_settings_auto;
                    case PeriodicityEnum.DAILY:
                        return CommonStrings.sync_settings_daily;
                    case PeriodicityEnum.WEEKLY:
                        return CommonStrings.sync_settings_weekly;
                    case PeriodicityEnum.MONTHLY:
                        return CommonStrings.sync_settings_monthly;
                    case PeriodicityEnum.MANUAL:
                        return CommonStrings.sync_settings_manual;
                    // A numeric value cast to the enum that matches none of the five listed
                    // members gets an empty label.
                    default:
                        return "";
                }
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack ignores its input and returns WEEKLY, so a two-way binding through this
            // converter would set the source to WEEKLY.
            return PeriodicityEnum.WEEKLY;
        }
    }
}
