/*
 * Turns an OrganizationMethodEnum value into its localized folder-sync label from CommonStrings.
 * None has its own label. Null, a value of another type, or an unlisted member gives an empty
 * string.
 */
using Lorvevo.Core.Resources;
using Lorvevo.GestureRecognizers;
using Lorvevo.ViewModels;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class OrgMethodEnumToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is OrganizationMethodEnum)
            {
                switch ((OrganizationMethodEnum)value)
                {
                    case OrganizationMethodEnum.None:
                        return CommonStrings.folder_sync_settings_none;
                    case OrganizationMethodEnum.Year:
                        return CommonStrings.folder_sync_settings_year;
                    case OrganizationMethodEnum.Month:
                        return CommonStrings.folder_sync_settings_month;
                    case OrganizationMethodEnum.YearMonth:
                        return CommonStrings.folder_sync_settings_year_month;
                    case OrganizationMethodEnum.YearMonthDay:
                        return CommonStrings.folder_sync_settings_year_month_day;
                    // A numeric value cast to the enum that matches none of the five members gets
                    // an empty label.
                    default:
                        return "";
                }
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack ignores its input and returns Month, so a two-way binding through this
            // converter would write Month back whatever the target holds.
            return OrganizationMethodEnum.Month;
        }
    }
}
