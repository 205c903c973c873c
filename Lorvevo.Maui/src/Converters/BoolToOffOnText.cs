/*
 * Turns true into the localized "on" string and false, null or non-bool values into "off".
 */
using Lorvevo.Core.Resources;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class BoolToOffOnText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool b && b ? CommonStrings.on : CommonStrings.off;
        }

        /// <summary>
        /// One-way only; ConvertBack yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
