/*
 * Builds a comment header from the author's name and the creation time.
 */
using Lorvevo.Models.Rest;
using System;

namespace Lorvevo.Converters
{
    // "Prénom Nom, 12/03/2024 14:05" (date de création en secondes Unix)
    public partial class CommentToCommentTitle
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Comment comment)
            {
                // CreatedDate is converted to local time and printed with the current culture's
                // short date and time patterns.
                var date = DateTimeOffset.FromUnixTimeSeconds(comment.CreatedDate).LocalDateTime;
                return $"{comment.FullName}, {date.ToShortDateString()} {date.ToShortTimeString()}";
            }

            // Values that are not a Comment give an empty title.
            return string.Empty;
        }
    }
}
