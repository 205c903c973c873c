/*
 * Formats a number of seconds as a timer string, with each part zero-padded to at least two
 * digits. Below one hour the result is "mm:ss", and from one hour up it is "hh:mm:ss". Null gives
 * an empty string. If an exception is thrown, it is logged through App.Analytics and whatever text
 * was built so far is returned.
 */
using Lorvevo.Core.Resources;
using Lorvevo.GestureRecognizers;
using Lorvevo.ViewModels;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class SecondsToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string timerText = "";

            if (value != null)
            {
                try
                {
                    // The (double) cast unboxes, so value must be a boxed double; a boxed int or
                    // any other type throws InvalidCastException, which is caught below.
                    TimeSpan time = TimeSpan.FromSeconds((double)value);
                    // Example: 3725 s has TotalHours of about 1.03, which truncates to 1, giving
                    // "01:" with 125 s left over. A count of 100 hours or more prints three or
                    // more digits.
                    if (time.TotalHours >= 1)
                    {
                        double totalHours = Math.Truncate(time.TotalHours);
                        timerText = totalHours.ToString("00") + ":";
                        time = time - TimeSpan.FromHours(totalHours);
                    }

                    // Continuing the example, 125 s gives "02:" with 5 s left. Under one minute,
                    // "00:" keeps the minutes field present.
                    if (time.TotalMinutes >= 1)
                    {
                        double totalMinutes = Math.Truncate(time.TotalMinutes);
                        timerText = timerText + totalMinutes.ToString("00") + ":";
                        time = time - TimeSpan.FromMinutes(totalMinutes);
                    }
                    else
                        timerText = timerText + "00:";

                    // The example ends as "01:02:05". Casting to int drops fractional seconds.
                    timerText = timerText + ((int)time.TotalSeconds).ToString("00");
                }
                catch (Exception ex)
                {
                    App.Analytics.LogException("SecondsToText.Convert", ex);
                }

            }

            return timerText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0.0d;
        }
    }
}
