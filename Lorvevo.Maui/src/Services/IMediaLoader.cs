/*
 * Contract for loading one media item on the platform: thumbnail source and its cancellation,
 * native and full-screen images, EXIF read and description write, file name and size, a cloud
 * check, a resized image and a raw image stream that may be allowed network access.
 */
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using System.IO;
using System.Threading.Tasks;

namespace Lorvevo.Services
{
    public interface IMediaLoader
    {
        ImageSource ThumbnailSource { get; set; }

        Task<object> GetNativeSource(MediaType mediaType);

        Task<ExifData> GetExifData();

        Task SetExifDescription(string description);

        ImageSource GetThumbnailSource();

        string GetFileName();

        void CancelFormsThumbnailRequest();

        void CancelNativeThumbnailRequest();

        Task<bool> IsCloudAsset();

        Task<long> GetFileSize();

        Task<object> GetNativeFullScreenImage();

        object GetResizedImage(int width, int height);

        Task<Stream> GetImageStream(bool allowNetworkAccess);
    }
}
