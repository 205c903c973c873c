using Lorvevo.Models;
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System;

namespace Lorvevo.Converters
{
    // Source de CustomVideoPlayer : l'identifiant du média (le lecteur Android lit une vidéo de l'appareil par son _id MediaStore,
    // une vidéo du cloud par les liens de son fichier)
    public class MediaToVideoSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Photos and values that are not Media give null, so the player gets no source.
            if (value is Media media && media.MediaType == MediaType.Video)
            {
                return media.UniqueId;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
