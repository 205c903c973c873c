using Lorvevo.Models;
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    // Chemin lu par CustomVideoPlayer : la version optimisée si le serveur en donne une
    public class MediaToVideoSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Media media && media.MediaType == MediaType.Video)
            {
                return media.OptimizedVideoPath ?? media.FilePath;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
