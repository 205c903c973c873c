/*
 * Extends the stored transfer row with aliases over its columns and with fields kept only in
 * memory. GetBase copies the column values into a plain TransferItem for saving and drops the
 * in-memory fields. IsSameAlbumAs decides whether two transfers target the same album.
 */
using Lorvevo.Services;
using System;
using System.Globalization;

namespace Lorvevo.Models.Database
{
    // Transfert en mémoire : la ligne de la base (TransferItem) et ce que le gestionnaire de transferts garde à côté
    public class TransferItemExt : TransferItem
    {
        /// <summary>
        /// Alias over the User column, so GetBase keeps it.
        /// </summary>
        public string UserId
        {
            get => User;
            set => User = value;
        }

        public long ProcessId
        {
            get => TransferProcessId;
            set => TransferProcessId = value;
        }

        public string SessionId
        {
            get => SpecificSessionId;
            set => SpecificSessionId = value;
        }

        public DateTime FileModificationDate
        {
            // Read as a round-trip date string; null or unparseable text gives default(DateTime).
            get => DateTime.TryParse(ModificationDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ? date : default;
            // Stored in the round-trip "o" format, which the getter parses back with its kind
            // kept.
            set => ModificationDate = value.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// GetBase does not copy the properties from here down.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// "clip.MP4" gives "MP4"; a name without an extension, or a null name, gives an empty
        /// string.
        /// </summary>
        public string Extension => System.IO.Path.GetExtension(FileName ?? "").TrimStart('.');
        public string AccountId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsBusiness { get; set; }
        public bool AddToEnd { get; set; }
        public IMediaLoader MediaLoader { get; set; }
        public long TransferedSize { get; set; }
        public int RetriableRetryCount { get; set; }
        public DateTime? StartedOnDate { get; set; }

        // Copie des seules colonnes de la base : SaveTransfer refuse les types dérivés
        public TransferItem GetBase()
        {
            return new TransferItem
            {
                Id = Id,
                UploadId = UploadId,
                UploadUrl = UploadUrl,
                AlbumId = AlbumId,
                LocalId = LocalId,
                RemoteId = RemoteId,
                FileName = FileName,
                ErrorCode = ErrorCode,
                ErrorMessage = ErrorMessage,
                SoftDeleted = SoftDeleted,
                TransferProcessId = TransferProcessId,
                NotificationMessage = NotificationMessage,
                FolderPath = FolderPath,
                AlbumName = AlbumName,
                User = User,
                DownloadUrl = DownloadUrl,
                DownloadThumbUrl = DownloadThumbUrl,
                DownloadVisualizationUrl = DownloadVisualizationUrl,
                TransferType = TransferType,
                MediaType = MediaType,
                ModificationDate = ModificationDate,
                Rotation = Rotation,
                Checksum = Checksum,
                SpecificSessionId = SpecificSessionId,
                RetryCount = RetryCount,
                Status = Status,
                Progress = Progress,
                FileSize = FileSize
            };
        }

        // Même destination : même album, ou même chemin de dossiers quand l'album n'existe pas encore
        public bool IsSameAlbumAs(TransferItemExt other)
        {
            if (other == null)
                return false;

            // An album id on either side decides alone: "a1" against null is false, even when the
            // folder paths match.
            if (!string.IsNullOrEmpty(AlbumId) || !string.IsNullOrEmpty(other.AlbumId))
                return string.Equals(AlbumId, other.AlbumId);

            // Without ids, a null folder path equals an empty one. Album names compare exactly,
            // case included.
            return string.Equals(FolderPath ?? "", other.FolderPath ?? "") && string.Equals(AlbumName, other.AlbumName);
        }
    }
}
