/*
 * Matches media on the device against the file list the server returned, using MD5 checksums.
 * InsertFiles reads the first album, hashes each device item not already tied to an upload
 * transfer through GetChecksum, and records a completed upload for each hash the server already
 * holds. It reports start and per-item progress to the UI through SendSyncEvent.
 * ProcessFilesServer hands the same server list to the database for soft deletion. Both methods
 * return false when cancelled so the caller can stop.
 */
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace Lorvevo.Services
{
    public partial class SyncService
    {
        // Empreinte MD5 du fichier de l'appareil (celle que le serveur garde pour chaque fichier)
        private async Task<string> GetChecksum(Media media, bool allowNetworkAccess, CancellationToken ct)
        {
            // A cached checksum is returned without reading the file again.
            if (!string.IsNullOrEmpty(media.Checksum))
                return media.Checksum;

            try
            {
                using var stream = await media.MediaLoader.GetImageStream(allowNetworkAccess);
                // A missing stream or a cancellation yields null and leaves Checksum unset, so a
                // later call tries again.
                if (stream == null || ct.IsCancellationRequested)
                    return null;

                // Lowercase hex matches the lowercased keys InsertFiles builds from server
                // checksums; uppercase here would never find a match.
                media.Checksum = Convert.ToHexStringLower(await MD5.HashDataAsync(stream, ct));
            }
            catch (Exception ex)
            {
                // Any failure, including a cancellation thrown during hashing, is logged and
                // turned into null instead of propagating.
                App.Analytics.LogException("SyncService.GetChecksum", ex);
                return null;
            }

            return media.Checksum;
        }

        // Les fichiers supprimés du serveur ne comptent plus comme sauvegardés
        private async Task<bool> ProcessFilesServer(GetFilesResponse serverFiles, CancellationToken ct)
        {
            // A null list from the server is passed on as empty rather than skipped.
            await App.Database.SetFileToSoftDeleted(serverFiles.List ?? new List<AlbumFile>());
            return !ct.IsCancellationRequested;
        }

        // Analyse de la galerie : un média de l'appareil dont l'empreinte est sur le serveur est marqué "sur le cloud"
        private async Task<bool> InsertFiles(GetFilesResponse serverFiles, List<TransferItem> transfers, CancellationToken ct)
        {
            var albums = await App.MediaReader.GetAlbumsList(false);
            // With no albums there is nothing to scan, and false is returned just as for a
            // cancellation.
            if (albums == null || albums.Count == 0 || ct.IsCancellationRequested)
                return false;

            // Only albums[0] is scanned, and a null photo list is treated as empty.
            var medias = await App.MediaReader.GetAlbumPhotos(albums[0]) ?? new List<Media>();
            // Device ids already tied to an upload transfer are skipped, so they are neither
            // hashed nor inserted twice.
            var known = new HashSet<string>(transfers.Where(t => t.TransferType == TransferType.Upload && t.LocalId != null).Select(t => t.LocalId));
            // Server files are keyed by lowercased checksum; GroupBy keeps the first file for each
            // checksum, since ToDictionary would throw on duplicate keys.
            var onServer = (serverFiles.List ?? new List<AlbumFile>()).Where(f => !string.IsNullOrEmpty(f.Checksum?.ChecksumStr))
                .GroupBy(f => f.Checksum.ChecksumStr.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());

            await SendSyncEvent(SyncEventMessage.SyncEvent.Started, medias.Count);
            var found = new List<TransferItem>();
            for (int i = 0; i < medias.Count; i++)
            {
                var media = medias[i];
                if (!known.Contains(media.UniqueId))
                {
                    // InsertFiles passes false for allowNetworkAccess.
                    var checksum = await GetChecksum(media, false, ct);
                    if (ct.IsCancellationRequested)
                        return false;

                    // A null checksum, from an unreadable or failed item, simply means no match.
                    if (checksum != null && onServer.TryGetValue(checksum, out var file))
                    {
                        found.Add(new TransferItem
                        {
                            LocalId = media.UniqueId,
                            RemoteId = file.FileId,
                            FileName = file.Name,
                            Checksum = checksum,
                            TransferType = TransferType.Upload,
                            MediaType = media.MediaType,
                            Status = TransferStatus.Done,
                            Progress = 1,
                            User = App.CurrentUserPrefs.UserEmail
                        });
                    }
                }
                // Progress goes out for every item, skipped ones included, e.g. the third of ten
                // sends (3, 10), so the count reaches the total unless the run is cancelled.
                await SendSyncEvent(SyncEventMessage.SyncEvent.Progress, i + 1, medias.Count);
            }

            // EndedWithChanges is sent only when the database reports inserted rows; true is
            // returned whether or not anything matched.
            if (found.Count > 0 && await App.Database.InsertTransfers(found, App.CurrentUserPrefs.UserEmail) > 0)
                await SendSyncEvent(SyncEventMessage.SyncEvent.EndedWithChanges);

            return true;
        }

        private static Task SendSyncEvent(SyncEventMessage.SyncEvent syncEvent, params int[] values)
        {
            // The messenger send is marshalled onto the main thread, and the returned task
            // completes once it has run there.
            return MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new SyncEventMessage(syncEvent, values)));
        }
    }
}
