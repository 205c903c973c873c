/*
 * True only when the value is TransferType.Upload; other types and null give false.
 */
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public class TransferIsUpload : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is TransferType type && type == TransferType.Upload;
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
