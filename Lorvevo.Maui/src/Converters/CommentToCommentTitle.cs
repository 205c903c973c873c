/*
 * ConvertBack ignores its input and returns null, so a two-way binding through this converter
 * writes null back to its source.
 */
using Lorvevo.GestureRecognizers;
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    public partial class CommentToCommentTitle : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
