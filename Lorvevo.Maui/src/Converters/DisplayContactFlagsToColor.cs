/*
 * Colors one filter option by comparing a DisplayContactTypes flags value with that option's
 * string parameter. The matching option gets the "OkColor" resource, and every other option gets
 * white under the dark theme and black otherwise. A value that is not DisplayContactTypes, or a
 * missing or non-string parameter, gives an empty string, and ConvertBack returns false.
 */
using Lorvevo.GestureRecognizers;
using Lorvevo.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class DisplayContactFlagsToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is DisplayContactTypes)
            {
                DisplayContactTypes currentDisplayContactTypes = (DisplayContactTypes)value;

                if (parameter != null)
                {
                    string indicator = parameter as string;
                    if (indicator != null)
                    {
                        // "ALL" matches when the DeviceContact, LorvevoContact, LorvevoGroup and
                        // NetworkAccess bits are all set, even if other bits are also set. The
                        // other indicators need an exact value: "CONTACT" needs exactly
                        // LorvevoContact | NetworkAccess, so LorvevoContact alone does not match.
                        // Because && binds tighter than ||, each line is its own condition.
                        if ((currentDisplayContactTypes & DisplayContactTypes.DeviceContact) != 0 && (currentDisplayContactTypes & DisplayContactTypes.LorvevoContact) != 0 && (currentDisplayContactTypes & DisplayContactTypes.LorvevoGroup) != 0 && (currentDisplayContactTypes & DisplayContactTypes.NetworkAccess) != 0 && indicator.Equals("ALL") ||
                            (currentDisplayContactTypes == (DisplayContactTypes.LorvevoContact | DisplayContactTypes.NetworkAccess) && indicator.Equals("CONTACT")) ||
                            (currentDisplayContactTypes == DisplayContactTypes.DeviceContact && indicator.Equals("DEVICE")) ||
                            (currentDisplayContactTypes == DisplayContactTypes.NetworkAccess && indicator.Equals("NETWORK")) ||
                            (currentDisplayContactTypes == DisplayContactTypes.LorvevoGroup && indicator.Equals("GROUP")))
                        {
                            return (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["OkColor"];
                        }
                        else
                        {
                            // The theme is read on every call, so each non-matching option
                            // contrasts with the current dark or light background.
                            return ((Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark) ? Microsoft.Maui.Graphics.Colors.White : Microsoft.Maui.Graphics.Colors.Black);
                        }
                    }
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
