using Lorvevo.Models;
using Lorvevo.Models.Database;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lorvevo.Services
{
    public interface IMediaReader
    {
        Task<List<Album>> GetAlbumsList(bool refresh = false);

        bool CheckLibraryNeedsUpdate(object changes);

        Task<List<Media>> GetAlbumPhotos(Album album);

        Task<Media> GetPhoto(string localId);

        Task<int> DeleteFiles(List<Media> medias);

        Task AddToGallery(string filePath, bool isVideo, TransferItemExt transfer);

        string GetDownloadFolder();

        List<string> GetCacheFolders();

        // Progression d'un envoi : rien à redessiner dans la galerie Android
        void UpdatePhotoWithProgress(bool uploading)
        {
        }

        // Comptes business seulement : pas de cache d'album côté appareil
        Task RefreshAlbum(string accountId, string albumId, bool stopRecursion, FoldersSorting sorting, SortDirection direction, bool showLoader) => Task.CompletedTask;

        /// <summary>
        /// These default bodies do nothing. They can be reached only through an IMediaReader
        /// reference unless the class declares its own.
        /// </summary>
        Task UpdateAlbumCover(TransferItemExt transfer, string folderId, string albumId) => Task.CompletedTask;

        // Les EXIF lus sur Android sont déjà au bon format
        Task<ExifData> TryFixExifData(ExifData exifData) => Task.FromResult(exifData);
    }
}
