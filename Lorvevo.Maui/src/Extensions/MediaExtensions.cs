/*
 * Turns a cloud album file into the Media model so the viewer can show it.
 */
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using System;

namespace Lorvevo.Extensions
{
    public static class MediaExtensions
    {
        // Fichier d'un album du cloud vu comme un Media de la visionneuse (dates serveur en secondes Unix)
        public static Media ConvertToMedia(this AlbumFile file, string folderPath)
        {
            // UniqueId and RemoteAlbumId both take the file id. FilePath prefers the original
            // link, falls back to the default link, and is null when no links exist. Only the
            // exact type "video" becomes Video; anything else is Photo. Server dates are Unix
            // seconds read as UTC: the publication date becomes AddedDate, and the shooting date
            // fills both ModificationDate and DateTaken.
            return new Media
            {
                AlbumFile = file,
                UniqueId = file.FileId,
                RemoteAlbumId = file.FileId,
                Name = file.Name,
                FileName = file.Name,
                FileNameOriginal = file.Name,
                FilePath = file.Links?.Original ?? file.Links?.Default,
                FolderPath = folderPath,
                Size = file.Size,
                Width = file.Width,
                Height = file.Height,
                Orientation = file.Rotation,
                MediaType = "video".Equals(file.LorvevoType) ? MediaType.Video : MediaType.Photo,
                AddedDate = DateTimeOffset.FromUnixTimeSeconds(file.PublicationDate).UtcDateTime,
                ModificationDate = DateTimeOffset.FromUnixTimeSeconds(file.ShootingDate).UtcDateTime,
                DateTaken = DateTimeOffset.FromUnixTimeSeconds(file.ShootingDate).UtcDateTime,
                Caption = file.Caption
            };
        }
    }
}
