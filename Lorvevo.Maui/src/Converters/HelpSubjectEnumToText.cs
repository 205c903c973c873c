/*
 * Turns a HelpSubjectEnum value into its localized label from CommonStrings. Null, a value that is
 * not HelpSubjectEnum, or an unlisted member gives an empty string.
 */
using Lorvevo.Core.Resources;
using Lorvevo.GestureRecognizers;
using Lorvevo.ViewModels;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class HelpSubjectEnumToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is HelpSubjectEnum)
            {
                switch ((HelpSubjectEnum)value)
                {
                    case HelpSubjectEnum.HelpUse:
                        return CommonStrings.contact_us_help_use;
                    case HelpSubjectEnum.Offers:
                        return CommonStrings.contact_us_offers;
                    case HelpSubjectEnum.Others:
                        return CommonStrings.contact_us_others;
                    case HelpSubjectEnum.AboutOrders:
                        return CommonStrings.contact_us_about_orders;
                    case HelpSubjectEnum.Problem:
                        return CommonStrings.contact_us_problem;
                    // A numeric value cast to the enum that matches none of the five members lands
                    // here.
                    default:
                        return "";
                }
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack ignores its input and returns HelpUse, so a two-way binding through this
            // converter would set the source to HelpUse.
            return HelpSubjectEnum.HelpUse;
        }
    }
}
