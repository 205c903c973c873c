using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using System;

namespace Lorvevo.Extensions
{
    public static class MediaExtensions
    {
        // Fichier d'un album du cloud vu comme un Media de la visionneuse (dates serveur en millisecondes Unix)
        public static Media ConvertToMedia(this AlbumFile file, string folderPath)
        {
            return new Media
            {
                AlbumFile = file,
                UniqueId = file.FileId,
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
                AddedDate = DateTimeOffset.FromUnixTimeMilliseconds(file.PublicationDate).UtcDateTime,
                ModificationDate = DateTimeOffset.FromUnixTimeMilliseconds(file.ShootingDate).UtcDateTime,
                DateTaken = DateTimeOffset.FromUnixTimeMilliseconds(file.ShootingDate).UtcDateTime,
                Caption = file.Caption
            };
        }
    }
}
