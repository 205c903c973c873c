/*
 * Two helpers: one turns a cancellation token into an awaitable task, the other maps database
 * transfer rows into in-memory TransferItemExt objects by copying each listed property.
 */
using Lorvevo.Models.Database;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvevo.Services
{
    public static partial class Extensions
    {
        // Tâche qui se termine quand le jeton est annulé
        public static Task WhenCanceled(this CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<bool>();
            // TrySetResult lets a repeated signal pass silently. A token that is already canceled
            // runs the callback at once, and one that can never be canceled leaves the task
            // pending for good.
            ct.Register(() => tcs.TrySetResult(true));
            return tcs.Task;
        }

        // Les lignes de la base vues comme des transferts en mémoire
        public static List<TransferItemExt> ExtendedClass(this List<TransferItem> transfers)
        {
            // A null list gives null rather than an empty list. A property added to TransferItem
            // must also be listed here, since only these assignments carry values over and every
            // other TransferItemExt property keeps its default.
            return transfers?.Select(t => new TransferItemExt
            {
                Id = t.Id,
                UploadId = t.UploadId,
                UploadUrl = t.UploadUrl,
                AlbumId = t.AlbumId,
                LocalId = t.LocalId,
                RemoteId = t.RemoteId,
                FileName = t.FileName,
                ErrorCode = t.ErrorCode,
                ErrorMessage = t.ErrorMessage,
                SoftDeleted = t.SoftDeleted,
                TransferProcessId = t.TransferProcessId,
                NotificationMessage = t.NotificationMessage,
                FolderPath = t.FolderPath,
                AlbumName = t.AlbumName,
                User = t.User,
                DownloadUrl = t.DownloadUrl,
                DownloadThumbUrl = t.DownloadThumbUrl,
                DownloadVisualizationUrl = t.DownloadVisualizationUrl,
                TransferType = t.TransferType,
                MediaType = t.MediaType,
                ModificationDate = t.ModificationDate,
                Rotation = t.Rotation,
                Checksum = t.Checksum,
                SpecificSessionId = t.SpecificSessionId,
                RetryCount = t.RetryCount,
                Status = t.Status,
                Progress = t.Progress,
                FileSize = t.FileSize
            }).ToList();
        }
    }
}
