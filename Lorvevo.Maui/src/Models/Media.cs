/*
 * Model for one photo or video shown in the app, with file details, a loader and UI state. Whether
 * it is a cloud item or a local one follows from AlbumFile and FilePath. The size, path, EXIF and
 * date helpers pick their source from those fields or from the loader.
 */
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Microsoft.Maui;
using System;
using System.Threading.Tasks;

namespace Lorvevo.Models
{
    // Photo ou vidéo : de la galerie de l'appareil (MediaLoader) ou d'un album du cloud (AlbumFile)
    public class Media : BindableBase
    {
        /// <summary>
        /// Backing fields for the properties whose setters go through SetProperty; the remaining
        /// properties are plain auto-properties.
        /// </summary>
        private bool _mediaLoading;
        private bool _failedToLoad;
        private bool _selected;
        private bool _isOnCloud;
        private bool _notToSync;
        private bool _unsupported;
        private string _caption;
        private bool _captionVisible;
        private Thickness _captionMargin;

        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string FileName { get; set; }
        public string FileNameOriginal { get; set; }
        public string FilePath { get; set; }
        public string FolderPath { get; set; }
        public long Size { get; set; }
        public string Checksum { get; set; }
        public MediaType MediaType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Orientation { get; set; }
        public double Duration { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime ModificationDate { get; set; }
        public DateTime LastModificationDate { get; set; }
        public DateTime DateTaken { get; set; }
        public IMediaLoader MediaLoader { get; set; }
        public AlbumFile AlbumFile { get; set; }
        public string RemoteAlbumId { get; set; }
        public string OptimizedVideoPath { get; set; }

        /// <summary>
        /// Any item with an AlbumFile counts as a cloud item.
        /// </summary>
        public bool IsWebAsset => AlbumFile != null;

        /// <summary>
        /// A local file needs a path and no AlbumFile; an item with neither counts as neither web
        /// nor local.
        /// </summary>
        public bool IsLocalFile => AlbumFile == null && !string.IsNullOrEmpty(FilePath);

        /// <summary>
        /// Null for items without an AlbumFile.
        /// </summary>
        public AlbumFileExifs Exifs => AlbumFile?.Exifs;

        public bool MediaLoading
        {
            get => _mediaLoading;
            set => SetProperty(ref _mediaLoading, value);
        }

        public bool FailedToLoad
        {
            get => _failedToLoad;
            set => SetProperty(ref _failedToLoad, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public bool IsOnCloud
        {
            get => _isOnCloud;
            set => SetProperty(ref _isOnCloud, value);
        }

        // Exclu de la sauvegarde automatique (FileNotToSync)
        public bool NotToSync
        {
            get => _notToSync;
            set => SetProperty(ref _notToSync, value);
        }

        public bool Unsupported
        {
            get => _unsupported;
            set => SetProperty(ref _unsupported, value);
        }

        public string Caption
        {
            get => _caption;
            set => SetProperty(ref _caption, value);
        }

        public bool CaptionVisible
        {
            get => _captionVisible;
            set => SetProperty(ref _captionVisible, value);
        }

        public Thickness CaptionMargin
        {
            get => _captionMargin;
            set => SetProperty(ref _captionMargin, value);
        }

        // Taille en Mo, deux décimales au plus
        public async Task<string> GetFileSize()
        {
            long size = Size;
            // A size of 0 or less is asked of the loader; with no loader it stays as is, and the
            // result is "0".
            if (size <= 0 && MediaLoader != null)
            {
                size = await MediaLoader.GetFileSize();
            }

            // Divided by 1,048,576 and rounded: 1,572,864 bytes gives 1.5. ToString uses the
            // current culture, so the separator may be a comma.
            return Math.Round(size / (1024d * 1024d), 2).ToString();
        }

        public Task<string> GetMediaPath()
        {
            // Web assets give their folder path and others their file path; the returned task is
            // already complete.
            return Task.FromResult(IsWebAsset ? FolderPath : FilePath);
        }

        public async Task<ExifData> GetExifsInfo()
        {
            // Null when there is no loader.
            return MediaLoader != null ? await MediaLoader.GetExifData() : null;
        }

        public DateTime GetDateTaken()
        {
            // default(DateTime) means unset. The order is DateTaken, then ModificationDate, then
            // AddedDate, which is returned even when it is also unset.
            if (DateTaken != default)
                return DateTaken;

            return ModificationDate != default ? ModificationDate : AddedDate;
        }
    }
}
