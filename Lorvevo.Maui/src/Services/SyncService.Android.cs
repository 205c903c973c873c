/*
 * Scans local albums that the user has set up as sync folders, works out which media still need
 * uploading, and queues them on the app's transfer manager. SyncFolders is the entry point: it
 * checks the current state, preferences and login, can reconcile server deletions and errored
 * transfers, then reads each enabled folder's media and passes it to SynchronizeFolder. That
 * method cuts the media into batches for UploadPhotos, which groups them by target folder and
 * album. AddPhotosToUpload resolves the server album id, drops files the server already has, and
 * removes checksum duplicates before enqueueing. One run shares the state property,
 * _startedTransfers and _checksumsAddedPerAlbum.
 */
using System.Diagnostics;
using System.Net;
using Android.Util;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Database;
using Lorvevo.Database.Models;
using Lorvevo.Helpers;
using Lorvevo.Logger;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.ViewModels;
using CheckForMultipleFilesResponse = Lorvevo.Models.Rest.CheckForMultipleFilesResponse;

namespace Lorvevo.Services
{
    public partial class SyncService
    {
        /// <summary>
        /// Batch size used by SynchronizeFolder. UploadPhotos then splits each batch by target
        /// album, so each RemovePhotosUploaded call sends at most this many checksums in its single
        /// GetUploadedFiles request.
        /// </summary>
        private const int NUM_CHECKSUMS_PER_REQUEST = 20;
        /// <summary>
        /// Becomes true when media are handed to the transfer manager, or when WaitTransfers sees
        /// pending transfers. SyncFolders resets it at the start of a run and returns it at the
        /// end.
        /// </summary>
        private bool _startedTransfers = false;
        /// <summary>
        /// Holds "checksum|albumId" keys for media already queued in the current SyncFolders run.
        /// It is recreated before the folder loop, so a file that appears in two sync folders with
        /// the same target album is queued only once per run.
        /// </summary>
        private List<string> _checksumsAddedPerAlbum;

        private SyncFoldersState _syncFoldersState;

        /// <summary>
        /// Every assignment broadcasts SyncFoldersStateChanged, even if the value does not change.
        /// SyncFolders treats anything other than Idle as "a run is already active".
        /// </summary>
        public SyncFoldersState SyncFoldersState
        {
            get => _syncFoldersState;
            private set
            {
                _syncFoldersState = value;
                WeakReferenceMessenger.Default.Send(new SyncEventMessage(SyncEventMessage.SyncEvent.SyncFoldersStateChanged));
            }
        }

        private CancellationTokenSource _ctsPeriodicCheck;

        /// <summary>
        /// Cancels and disposes any previous loop's source, then loops until that source is
        /// cancelled. After each two-minute delay it checks the token again, and whenever no folder
        /// sync is active it sends a StartSyncFolders message with the flag set to true. The delay
        /// itself does not watch the token, so a stop is noticed only at the next wake-up.
        /// </summary>
        public async Task StartPeriodicCheckToSync()
        {
            _ctsPeriodicCheck?.Cancel();
            _ctsPeriodicCheck?.Dispose();

            _ctsPeriodicCheck = new CancellationTokenSource();
            var ct = _ctsPeriodicCheck.Token;

            while (!ct.IsCancellationRequested)
            {
                if (SyncFoldersState == SyncFoldersState.Idle)
                {
                    WeakReferenceMessenger.Default.Send<SyncMessage>(new SyncMessage(SyncMessage.SyncAction.StartSyncFolders, true));
                }

                await Task.Delay(TimeSpan.FromMinutes(2));
            }
        }

        /// <summary>
        /// Cancels the running loop, which exits at its next check. Clearing the field means a
        /// later Start has nothing to cancel.
        /// </summary>
        public void StopPeriodicCheckToSync()
        {
            _ctsPeriodicCheck?.Cancel();
            _ctsPeriodicCheck?.Dispose();
            _ctsPeriodicCheck = null;
        }

        /// <summary>
        /// Runs one folder-sync pass and returns whether transfers were queued or seen pending. It
        /// returns false without doing anything if a pass is already running, if there is no
        /// "session_id" setting, or if an auto pass finds no preferences or sync mode off. Auto
        /// passes also require internet access (plus WiFi under WifiOnly) and wait for transfers to
        /// drain. fullSync adds reconciliation of server deletions and errored transfers.
        /// Exceptions are logged and never propagate.
        /// </summary>
        public async Task<bool> SyncFolders(bool auto, bool fullSync, CancellationToken ct, ILogger logger = null)
        {
            logger?.Log("SYNC_FOLDERS", "Started->" + DateTime.UtcNow);

            if (SyncFoldersState != SyncFoldersState.Idle)
            {
                logger?.Log("SYNC_FOLDERS", "Already running->" + DateTime.UtcNow);
                return false;
            }

            if (auto && (App.CurrentUserPrefs == null || !App.CurrentUserPrefs.SyncModeOn))
            {
                logger?.Log("SYNC_FOLDERS", "Sync is OFF->" + DateTime.UtcNow);
                return false;
            }

            if (!App.AppSettings.ContainsKey("session_id"))
            {
                logger?.Log("SYNC_FOLDERS", "Not logged in ->" + DateTime.UtcNow);
                return false;
            }

            logger?.Log("SYNC_FOLDERS", "Sync is ON->" + DateTime.UtcNow);

            // Reset before the state becomes Running, so the return value reflects only this pass.
            _startedTransfers = false;
            SyncFoldersState = SyncFoldersState.Running;
            // Progress label used by the catch block. For example, an auto full pass that fails
            // inside SynchronizeFolder is reported to analytics as "SyncFolders_Step_a_f_5.4".
            var step = "0";
            try
            {
                // The work runs on a thread-pool task. A return inside the lambda leaves only the
                // lambda, so step "7" (and for auto passes WaitTransfers) still runs, and the
                // finally block still resets the state.
                await Task.Run(async () =>
                {
                    if (auto)
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            logger?.Log("SYNC_FOLDERS", "No network connection" + DateTime.UtcNow);
                            return;
                        }

                        logger?.Log("SYNC_FOLDERS", "Has network connection" + DateTime.UtcNow);

                        // With the WifiOnly preference, an auto pass is skipped unless a WiFi
                        // connection profile is present. Manual passes ignore this check.
                        if (App.CurrentUserPrefs.SyncConnectivity == ConnectivityEnum.WifiOnly &&
                            !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                        {
                            return;
                        }
                    }

                    step = "1";
                    // if physical connection to network is off, wait to continue
                    if (!(await WaitNetworkConnection(ct)))
                    {
                        return;
                    }

                    logger?.Log("SYNC_FOLDERS", "Connection is good, wait for transfers manager init" + DateTime.UtcNow);
                    // WaitTransferManagerReady polls for up to 30 seconds; a manager that never
                    // becomes ready ends the pass.
                    if (!await WaitTransferManagerReady(30))
                    {
                        logger?.Log("SYNC_FOLDERS", "Transfers manager not ready" + DateTime.UtcNow);
                        return;
                    }

                    step = "2";

                    logger?.Log("SYNC_FOLDERS", "All systems go!" + DateTime.UtcNow);
                    SyncFoldersState = SyncFoldersState.FetchingFiles;

                    logger?.Log("SYNC_FOLDERS", "Checking deleted files->" + DateTime.UtcNow);
                    if (fullSync)
                    {
                        // Returns true only when the server file list marked at least one local
                        // record soft-deleted; listeners are then told EndedWithChanges on the
                        // main thread.
                        var deletedFiles = await CheckDeletedFilesOnServer(ct);
                        if (ct.IsCancellationRequested) return;

                        step = "3";
                        if (deletedFiles)
                        {
                            await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new SyncEventMessage(SyncEventMessage.SyncEvent.EndedWithChanges)));
                        }
                    }

                    var mediaReader = App.Services.GetService<IMediaReader>();

                    logger?.Log("SYNC_FOLDERS", "Gettings albums & sync folders" + DateTime.UtcNow);
                    // Both reads are started before either is awaited, so the local album scan and
                    // the database query overlap.
                    var taskGetAlbumsList = mediaReader.GetAlbumsList(true);
                    var taskGetSyncFolders = ((LorvevoCommonDatabase)App.Database).GetSyncFolders(App.CurrentUserPrefs.UserEmail);
                    var albums = await taskGetAlbumsList;

                    logger?.Log("SYNC_FOLDERS", $"Albums Count: {albums?.Count ?? -1}" + $"->{DateTime.UtcNow}");

                    var syncFolders = await taskGetSyncFolders;
                    logger?.Log("SYNC_FOLDERS", $"Sync Folders Count: {syncFolders?.Count ?? -1}" + $"->{DateTime.UtcNow}");

                    if (ct.IsCancellationRequested) return;

                    step = "4";
                    // Keeps only folders with SyncOn, ordered by album type and then by name (a
                    // null name counts as empty), so folders are processed in a stable order.
                    syncFolders = syncFolders.Where(s => s.SyncOn).OrderBy(x => x.AlbumType).ThenBy(n => n?.Name ?? string.Empty).ToList();

                    var allTransfersDB = await App.Database.GetAllTransfers(App.CurrentUserPrefs.UserEmail);
                    var allNotToSync = await App.Database.GetAllNotToSync(App.CurrentUserPrefs.UserEmail);

                    if (ct.IsCancellationRequested) return;

                    // Loaded once and not reloaded during the folder loop, so it does not include
                    // media queued earlier in this same pass. _checksumsAddedPerAlbum covers that
                    // gap.
                    var allTransfers = allTransfersDB?.ExtendedClass();
                    logger?.Log("SYNC_FOLDERS", $"AllTransfers Count: {allTransfers?.Count ?? -1}" + $"->{DateTime.UtcNow}");

                    if (fullSync)
                    {
                        // On full passes, errored transfers whose files the server already holds
                        // are cleared before new media are scanned.
                        if (await CheckErrorTransfers(allTransfers, true, ct))
                        {
                            await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new SyncEventMessage(SyncEventMessage.SyncEvent.EndedWithChanges)));
                        }
                    }

                    _checksumsAddedPerAlbum = new List<string>();
                    step = "5";
                    foreach (var folder in syncFolders)
                    {
                        // SyncModeOn is read again for every folder, so switching sync off stops
                        // the pass between folders. The same check repeats per batch and per media
                        // further down.
                        if (!App.CurrentUserPrefs.SyncModeOn) return;

                        if (folder.SyncOn)
                        {
                            step = "5.1";
                            logger?.Log("SYNC_FOLDERS", $"Processing folder: {folder.Name}" + $" ->{DateTime.UtcNow}");
                            // Matches the sync folder to a local album by id; an empty id on
                            // either side never matches.
                            var album = albums?.FirstOrDefault(x =>
                                !string.IsNullOrEmpty(x?.Id) &&
                                !string.IsNullOrEmpty(folder?.LocalId) && x.Id.Equals(folder.LocalId));

                            if (album != null)
                            {
                                step = "5.2";
                                var allMedia = await mediaReader.GetAlbumPhotos(album);
                                if (ct.IsCancellationRequested) return;

                                // Newest media first, so the most recently added files are queued
                                // before older ones.
                                allMedia = allMedia.OrderByDescending(x => x.AddedDate).ToList();

                                step = "5.3";
                                if (!folder.PhotosOn)
                                {
                                    allMedia = allMedia.Where(x => x.MediaType != MediaType.Photo).ToList();
                                }

                                if (!folder.VideosOn)
                                {
                                    allMedia = allMedia.Where(x => x.MediaType != MediaType.Video).ToList();
                                }

                                if (ct.IsCancellationRequested) return;

                                step = "5.4";
                                await SynchronizeFolder(folder, allMedia, allTransfers, allNotToSync, logger, ct);
                                if (ct.IsCancellationRequested) return;

                                step = "5.5";
                            }
                            else
                            {
                                step = "5.6";
                                // A sync folder whose local album no longer exists is deleted from
                                // the database.
                                await ((LorvevoCommonDatabase)App.Database).DeleteSyncFolder(folder);
                                step = "5.7";
                            }
                        }

                        if (ct.IsCancellationRequested) return;
                    }

                    step = "6";
                    logger?.Log("SYNC_FOLDERS", "Finished adding medias to transfer->" + DateTime.UtcNow);

                    App.CurrentUserPrefs.LastSyncDate = DateTime.UtcNow;
                    // Stores the count of the first album returned by the media reader.
                    App.CurrentUserPrefs.LastPhotosCount = albums[0].Count;
                    App.SaveCurrentUserPrefs();
                });

                step = "7";

                // Only auto passes wait for the upload queue to drain; manual passes return once
                // media are queued.
                if (auto)
                {
                    await WaitTransfers(logger);
                }
            }
            catch (Exception ex)
            {
                logger?.Log("SYNC_FOLDERS_STEP_" + step, "Error:" + ex);
                App.Analytics.LogException("SyncFolders_Step_" + (auto ? "a_" : "") + (fullSync ? "f_" : "") + step, ex);
            }
            finally
            {
                // Sent on every exit path, including early returns and errors. The state goes back
                // to Idle afterwards, so a new pass can start.
                await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new SyncEventMessage(SyncEventMessage.SyncEvent.EndedWithChanges)));
                SyncFoldersState = SyncFoldersState.Idle;
            }


            return _startedTransfers;
        }

        /// <summary>
        /// Puts the state into WaitingTranfers, then polls once a second while transfers are
        /// pending and the manager is not Synchronizing, marking _startedTransfers each time. Once
        /// polling ends it retries errored uploads once and logs the error count before and after
        /// the retry. If the manager is not ready within 30 seconds, it returns without waiting.
        /// </summary>
        public async Task WaitTransfers(ILogger logger = null)
        {
            SyncFoldersState = SyncFoldersState.WaitingTranfers;

            if (!await WaitTransferManagerReady(30))
            {
                logger?.Log("SYNC_FOLDERS", "Transfers manager not ready" + DateTime.UtcNow);
                return;
            }

            while (App.TransferManager.PendingCount > 0 && App.TransferManager.State != TransferManagerState.Synchronizing)
            {
                logger?.Log("SYNC_FOLDERS", "Waiting. Transfers pending detected ->" + App.TransferManager.PendingCount);
                _startedTransfers = true;
                await Task.Delay(1000);
            }

            logger?.Log("SYNC_FOLDERS", "No more waiting. Transfers pending -> " + App.TransferManager.PendingCount);

            var erroredUploads = App.TransferManager.UploadsWithErrorCount();
            logger?.Log("SYNC_FOLDERS", $"Uploads with error -> " + erroredUploads);

            logger?.Log("SYNC_FOLDERS", "Retrying uploads with error ->" + DateTime.UtcNow);

            await App.TransferManager.RetryUploadsWithError();

            erroredUploads = App.TransferManager.UploadsWithErrorCount();
            logger?.Log("SYNC_FOLDERS", $"Uploads with error -> " + erroredUploads);

            logger?.Log("SYNC_FOLDERS", "Finished transferring medias ->" + DateTime.UtcNow);
        }

        /// <summary>
        /// Polls IsReady every 500 ms until it is true or maxWaitSeconds have passed, then returns
        /// the final IsReady value. With 30, that is at most about 60 polls.
        /// </summary>
        private async Task<bool> WaitTransferManagerReady(long maxWaitSeconds = 30, ILogger logger = null)
        {
            var transferManager = App.TransferManager;

            var startTime = DateTime.UtcNow;
            while (!transferManager.IsReady && (DateTime.UtcNow - startTime).TotalSeconds < maxWaitSeconds)
            {
                await Task.Delay(500);
                logger?.Log("SYNC_FOLDERS", "Waited another second for Transfers manager to be ready" + DateTime.UtcNow);
            }

            return transferManager.IsReady;
        }

        /**
         * @param folder A synchronized folder
         */
        private async Task SynchronizeFolder(SyncFolder folder, List<Media> albumMedia, List<TransferItemExt> allTransfers,
            List<FileNotToSync> allNotToSync, ILogger logger, CancellationToken ct)
        {
            try
            {
                logger?.Log("SYNC_FOLDERS", "Synchronising Folder ->" + DateTime.UtcNow);
                // Tracks the folder and album that UploadPhotos is collecting media for. It starts
                // empty with a null AlbumId, and it is passed from batch to batch through
                // UploadPhotos' return value, so an album id already resolved is reused when the
                // next batch starts on the same target.
                var current = new CurrentFolderAlbum
                {
                    Folder = "",
                    AlbumName = "",
                    AlbumId = null,
                };

                // A full buffer is flushed before the next media is added, and any remainder is
                // flushed after the loop. For example, 45 media go out as batches of 20, 20 and 5.
                // Any exception ends only this folder and is logged to analytics.
                var buffer = new List<Media>(NUM_CHECKSUMS_PER_REQUEST);
                foreach (var media in albumMedia)
                {
                    if (!App.CurrentUserPrefs.SyncModeOn) return;

                    if (buffer.Count == NUM_CHECKSUMS_PER_REQUEST)
                    {
                        current = await UploadPhotos(current, ct, buffer, folder, allTransfers, allNotToSync, logger);
                        if (ct.IsCancellationRequested) return;

                        buffer.Clear();
                    }

                    buffer.Add(media);
                }

                if (buffer.Count > 0)
                {
                    await UploadPhotos(current, ct, buffer, folder, allTransfers, allNotToSync, logger);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("SynchronizeFolder", ex);
            }
        }

        /// <summary>
        /// Walks folderPath one segment at a time from the root (empty id), listing child folders
        /// and descending into the one whose label matches exactly. It then lists that folder's
        /// albums and returns the id of the album named albumName. It returns null on cancellation
        /// or on a non-OK response or missing list, which makes the caller stop. It returns "" when
        /// a folder segment or the album does not exist yet. For example, a two-segment path makes
        /// two GetFolders calls and one GetLastAlbums call.
        /// </summary>
        private async Task<string> GetAlbumId(string folderPath, string albumName, CancellationToken ct)
        {
            var separator = await App.GetFolderPathSeparator();
            // Empty entries are removed, so leading, trailing or doubled separators do not create
            // blank segments to match.
            var folders = folderPath.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);

            var folderId = "";
            foreach (var folder in folders)
            {
                if (!await WaitNetworkConnection(ct)) return null;

                var foldersResponse = await App.RestClient.GetFolders(folderId, FoldersSorting.Name, SortDirection.Descending, ct);
                if (ct.IsCancellationRequested) return null;

                if (foldersResponse.StatusCode != System.Net.HttpStatusCode.OK || foldersResponse.Result?.List == null) return null;

                var folderDetail = foldersResponse.Result.List.FirstOrDefault(x => x.Label.Equals(folder));
                if (folderDetail == null) return "";

                folderId = folderDetail.FolderId;
            }

            var albumId = "";
            if (!await WaitNetworkConnection(ct)) return null;

            var albumsResponse = await App.RestClient.GetLastAlbums(-1, folderId, null, FoldersSorting.Name, SortDirection.Descending, ct);
            if (ct.IsCancellationRequested) return null;

            if (albumsResponse.StatusCode != System.Net.HttpStatusCode.OK || albumsResponse.Result?.List == null) return null;

            var albumDetail = albumsResponse.Result.List.FirstOrDefault(x => x.Label.Equals(albumName));
            if (albumDetail != null)
            {
                albumId = albumDetail.Albumid;
            }

            return albumId;
        }

        /// <summary>
        /// Works out each media's target folder and album, and collects consecutive media with the
        /// same target in albumMedias. When the target changes, the collected group goes through
        /// AddPhotosToUpload, and current is reset with a null AlbumId so the new target's id is
        /// looked up. The last group is sent at the end, and current is returned for the next
        /// batch.
        /// </summary>
        private async Task<CurrentFolderAlbum> UploadPhotos(CurrentFolderAlbum current, CancellationToken ct, List<Media> medias,
            SyncFolder syncFolder, List<TransferItemExt> allTransfers, List<FileNotToSync> allNotToSync, ILogger logger)
        {
            var albumMedias = new List<Media>();
            logger?.Log("SYNC_FOLDERS", $"Called upload photos with {medias.Count} medias->" + DateTime.UtcNow);
            var separator = await App.GetFolderPathSeparator();

            foreach (var media in medias)
            {
                if (!App.CurrentUserPrefs.SyncModeOn) return current;

                var folder = "";
                var album = "";
                SetFolderAndAlbumForMedia(media, syncFolder, separator, ref folder, ref album);

                if (!current.Folder.Equals(folder) || !current.AlbumName.Equals(album))
                {
                    if (albumMedias.Count > 0)
                    {
                        // same folder and album name
                        // do the uploading with the currentAlbumId, then continue with the new folder and album
                        await AddPhotosToUpload(albumMedias, current, logger, ct);
                        if (ct.IsCancellationRequested) return current;
                    }

                    current.Folder = folder;
                    current.AlbumName = album;
                    current.AlbumId = null;
                    albumMedias = new List<Media>();
                }

                // A size of zero or less is treated as unknown and read from the file.
                if (media.Size <= 0)
                {
                    media.Size = await media.MediaLoader.GetFileSize();
                }

                // 2147483648 bytes is 2^31 (2 GiB). Larger media are skipped; a file of exactly
                // that size passes.
                if (media.Size > 2147483648) continue;

                // Skips the media if a stored transfer has the same local id and also targets the
                // same folder path and album name (with AvoidRepeatedFiles on, any target counts).
                // The transfer must not be in Error status, or be in Error with error code 311 or
                // 636. An errored transfer with any other code does not block the file, so it is
                // queued again.
                if (allTransfers.FirstOrDefault(x => (
                                x.LocalId?.Equals(media.UniqueId) ?? false)
                                && ((
                                    (x.FolderPath ?? "").Equals(current.Folder ?? "")
                                    && (x.AlbumName?.Equals(current.AlbumName) ?? false))
                                    || App.CurrentUserPrefs.AvoidRepeatedFiles)
                                && (!(x.Status == TransferStatus.Error ||
                                x.Status == TransferStatus.Error) ||
                                (x.ErrorCode == 311
                                 || x.ErrorCode == 636))) != null)
                {
                    continue;
                }

                // Files listed as not to sync are skipped by local id.
                if (allNotToSync.FirstOrDefault(x => x.LocalId?.Equals(media.UniqueId) ?? false) != null)
                {
                    continue;
                }

                albumMedias.Add(media);
            }

            if (albumMedias.Count > 0)
            {
                // last album so far.
                // continue to next batch for this albumId
                current = await AddPhotosToUpload(albumMedias, current, logger, ct);
            }

            return current;
        }

        /// <summary>
        /// Resolves the server album id once per group; a null id means the lookup failed or was
        /// cancelled, and nothing is queued. RemovePhotosUploaded then removes, in place, the media
        /// the server already has, and a null result there also aborts. The remaining media are
        /// checksummed on the main thread, repeats of a "checksum|albumId" key already queued this
        /// run are dropped, and the rest go to the transfer manager. Exceptions are logged and
        /// current is returned.
        /// </summary>
        private async Task<CurrentFolderAlbum> AddPhotosToUpload(List<Media> albumMedias, CurrentFolderAlbum current, ILogger logger, CancellationToken ct)
        {
            try
            {
                if (!App.CurrentUserPrefs.SyncModeOn) return current;

                logger?.Log("SYNC_FOLDERS", $"Called AddPhotosToUpload with {albumMedias.Count} medias->" + DateTime.UtcNow);
                if (current.AlbumId == null)
                {
                    current.AlbumId = await GetAlbumId(current.Folder, current.AlbumName, ct);
                    if (ct.IsCancellationRequested || current.AlbumId == null) return current;
                }

                // With an empty album id and AvoidRepeatedFiles off, the album does not exist on
                // the server, so every media goes through without a server check.
                if (!string.IsNullOrEmpty(current.AlbumId) || App.CurrentUserPrefs.AvoidRepeatedFiles)
                {
                    //remove media that was already uploaded
                    var resRemove = await RemovePhotosUploaded(ct, albumMedias, string.IsNullOrEmpty(current.AlbumId) ? null : current.AlbumId, true);
                    if (resRemove == null || ct.IsCancellationRequested) return current;
                }

                logger?.Log("SYNC_FOLDERS", "RemovePhotosUploaded finished->" + DateTime.UtcNow);

                if (albumMedias.Count > 0)
                {
                    // _startedTransfers is set even if every media then turns out to be a
                    // duplicate.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        logger?.Log("SYNC_FOLDERS", $"Adding {albumMedias.Count} medias to Transfer Manager->" + DateTime.UtcNow);
                        _startedTransfers = true;
                        var distinctMedias = new List<Media>();

                        foreach (var media in albumMedias)
                        {
                            var checksum = await GetChecksum(media, true, ct);
                            if (ct.IsCancellationRequested) return;

                            if (checksum != null)
                            {
                                // For example, checksum "abc" for album "42" gives the key
                                // "abc|42". Media without a checksum are never deduplicated and
                                // are always added.
                                var addedHash = checksum + "|" + current.AlbumId;
                                if (_checksumsAddedPerAlbum.Contains(addedHash))
                                {
                                    continue;
                                }

                                _checksumsAddedPerAlbum.Add(addedHash);
                            }

                            distinctMedias.Add(media);
                        }

                        await App.TransferManager.AddPhotosToUpload(distinctMedias,
                            string.IsNullOrEmpty(current.AlbumId) ? null : current.AlbumId, current.Folder, current.AlbumName,
                            true);
                    });
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("SyncService.AddPhotosToUpload", ex);
            }

            return current;
        }

        /// <summary>
        /// Sets the target folder path and album name from the organization method and the media's
        /// modification date. For example, with Destination "Photos", separator "/" and a media
        /// modified on day 7 of month 5 of year Y: Month gives album "Y / 05"; YearMonth gives
        /// folder "Photos/Y" and album "05"; YearMonthDay gives folder "Photos/Y/05" and album
        /// "07". An unmatched method leaves both values as they were passed in.
        /// </summary>
        private void SetFolderAndAlbumForMedia(Media media, SyncFolder syncFolder, string separator, ref string folder, ref string album)
        {
            switch ((OrganizationMethodEnum)syncFolder.OrganizationMethod)
            {
                case OrganizationMethodEnum.None:
                    folder = syncFolder.Destination;
                    album = syncFolder.Name;
                    break;
                case OrganizationMethodEnum.Month:
                    folder = syncFolder.Destination;
                    album = $"{media.ModificationDate.Year} / {media.ModificationDate.Month:00}";
                    break;
                case OrganizationMethodEnum.Year:
                    folder = syncFolder.Destination;
                    album = $"{media.ModificationDate.Year}";
                    break;
                case OrganizationMethodEnum.YearMonth:
                    folder = $"{syncFolder.Destination}{separator}{media.ModificationDate.Year}";
                    album = $"{media.ModificationDate.Month:00}";
                    break;
                case OrganizationMethodEnum.YearMonthDay:
                    folder = $"{syncFolder.Destination}{separator}{media.ModificationDate.Year}{separator}{media.ModificationDate.Month:00}";
                    album = $"{media.ModificationDate.Day:00}";
                    break;
            }
        }

        /// <summary>
        /// Fetches the server file list and passes it to SetFileToSoftDeleted, returning true only
        /// when that reports at least one row. A non-OK response, an empty list or cancellation
        /// gives false. An error also gives false, after an analytics event with the error details.
        /// </summary>
        private async Task<bool> CheckDeletedFilesOnServer(CancellationToken ct)
        {
            try
            {
                if (!await WaitNetworkConnection(ct)) return false;

                var filesResponse = await App.RestClient.GetFiles();
                if (ct.IsCancellationRequested) return false;

                if (filesResponse.StatusCode == System.Net.HttpStatusCode.OK &&
                    filesResponse?.Result?.List != null &&
                    filesResponse.Result.List.Count > 0)
                {
                    if (!await WaitNetworkConnection(ct)) return false;
                    var deletedCount = await App.Database.SetFileToSoftDeleted(filesResponse.Result.List);
                    if (ct.IsCancellationRequested) return false;

                    return deletedCount > 0;
                }
            }
            catch (Exception ex)
            {
                // Missing values are recorded as "**", so each key always has a value.
                var telemetrics = new Dictionary<string, string>
                {
                    {nameof(ex.GetType), ex.GetType().FullName ?? "**"},
                    {nameof(ex.InnerException), ex.InnerException?.Message ?? "**" },
                    {nameof(ex.Message), ex.Message ?? "**"},
                    {nameof(ex.StackTrace), ex.StackTrace ?? "**" }
                };
                if (ex is WebException webException)
                {
                    telemetrics.Add(nameof(webException.Status), webException.Status.ToString());
                }

                App.Analytics.TrackEvent("SyncService_CheckDeletedFilesOnServer", telemetrics);
            }

            return false;
        }

        /// <summary>
        /// Checksums each media and removes those without a checksum. It asks the server in one
        /// request which checksums are already uploaded, filtered to albumId unless
        /// AvoidRepeatedFiles is on. Each matched media is removed from medias, and a Done,
        /// soft-deleted upload record linking its local id to the server file id is inserted. It
        /// returns those records, an empty list when nothing matched, or null on cancellation or a
        /// non-OK response.
        /// </summary>
        private async Task<List<TransferItemExt>> RemovePhotosUploaded(CancellationToken ct, List<Media> medias, string albumId, bool allowNetworkAccess)
        {
            List<TransferItemExt> result = new List<TransferItemExt>();
            try
            {
                var checksums = new List<Tuple<string, string>>(medias.Count);
                // Walks backwards, so RemoveAt never shifts an index that has not been visited
                // yet.
                for (int i = medias.Count - 1; i >= 0; i--)
                {
                    var media = medias[i];
                    // For media the loader reports as cloud assets, a network connection is waited
                    // for before checksumming.
                    if (await media.MediaLoader.IsCloudAsset())
                    {
                        if (!await WaitNetworkConnection(ct)) return null;
                    }

                    var checksum = await GetChecksum(medias[i], allowNetworkAccess, ct);
                    if (ct.IsCancellationRequested) return null;

                    if (checksum == null)
                    {
                        medias.RemoveAt(i);
                    }
                    else
                    {
                        checksums.Add(new(media.UniqueId, checksum));
                    }
                }

                if (checksums.Count == 0) return result;

                var deletedCount = 0;

                List<TransferItem> todelete = null;

                if (!await WaitNetworkConnection(ct)) return null;
                // Only the checksum part of each (UniqueId, checksum) pair is sent; the pairs map
                // server answers back to local media.
                var filesResponse = await App.RestClient.GetUploadedFiles(checksums.Select(x => x.Item2).ToList(), App.CurrentUserPrefs.AvoidRepeatedFiles ? null : albumId, ct);

                if (ct.IsCancellationRequested) return null;

                if (filesResponse.StatusCode == System.Net.HttpStatusCode.OK && filesResponse?.Result?.List != null && filesResponse.Result.List.Count > 0)
                {
                    // Server entries with the same checksum collapse to the first one, so each
                    // checksum maps to one server file.
                    var files = filesResponse.Result.List.GroupBy(x => x.Checksum.ChecksumStr).Select(g => g.First()).ToList();

                    todelete = new List<TransferItem>();
                    foreach (var albumFile in files)
                    {
                        // Several local media can share a checksum. Each gets its own record, all
                        // pointing to the same server file.
                        var tups = checksums.Where(y => y.Item2.Equals(albumFile.Checksum.ChecksumStr)).ToList();

                        foreach (var tup in tups)
                        {
                            if (tup != null)
                            {
                                int index = medias.FindIndex(z => z.UniqueId.Equals(tup.Item1));
                                if (index >= 0)
                                {
                                    medias.RemoveAt(index);
                                }
                            }

                            todelete.Add(new TransferItem()
                            {
                                LocalId = tup.Item1,
                                RemoteId = albumFile.FileId,
                                FileName = albumFile.Name,
                                SoftDeleted = true,
                                TransferType = TransferType.Upload,
                                Status = TransferStatus.Done,
                                Progress = 1,
                                AlbumId = albumId,
                                User = App.CurrentUserPrefs.UserEmail,
                            });
                        }
                    }

                    if (todelete != null && todelete.Count > 0)
                    {
                        // Stored records end up in allTransfers on later passes, so UploadPhotos
                        // skips these files there.
                        var inserted = await App.Database.InsertTransfers(todelete, App.CurrentUserPrefs.UserEmail);

                        deletedCount += inserted;
                        if (ct.IsCancellationRequested) return result ?? new List<TransferItemExt>();

                    }

                    result = todelete?.ExtendedClass();
                    todelete = null;
                    checksums = null;
                }
                else if (filesResponse.StatusCode != System.Net.HttpStatusCode.OK ||
                         filesResponse?.Result?.List == null)
                {
                    // An OK response with an empty list falls through and returns the empty
                    // result; only a non-OK response or a missing list returns null.
                    return null;
                }
            }
            catch (Exception ex)
            {
                App.Analytics?.LogException("SyncService.RemovePhotosUploaded", ex);
            }

            return result;
        }

        /// <summary>
        /// While there is no internet access, checks again every second or as soon as ct is
        /// cancelled. WaitingNetwork is sent once per wait rather than on every loop. Returns true
        /// when connected, and false whenever ct is cancelled, even if the network is up.
        /// </summary>
        private async Task<bool> WaitNetworkConnection(CancellationToken ct)
        {
            var waiting = false;
            while (Connectivity.NetworkAccess != NetworkAccess.Internet && !ct.IsCancellationRequested)
            {
                if (!waiting)
                {
                    WeakReferenceMessenger.Default.Send(new SyncEventMessage(SyncEventMessage.SyncEvent.WaitingNetwork));
                }

                waiting = true;
                await Task.WhenAny(Task.Delay(1000), ct.WhenCanceled());
            }

            if (ct.IsCancellationRequested) return false;

            return true;
        }

        /// <summary>
        /// Takes transfers in Error status with Progress 1, ordered by album id, and loads their
        /// local media. RemovePhotosUploaded checks each album group against the server, inserting
        /// Done records for files already uploaded. For each such file, the Error transfer with the
        /// same local and album id is removed through the transfer manager, and the result is true.
        /// SetNoProgressToErrorTransfers then runs, unless the method returned early.
        /// </summary>
        private async Task<bool> CheckErrorTransfers(List<TransferItemExt> allTransfers, bool allowNetwork, CancellationToken ct)
        {
            var result = false;
            try
            {
                var completedTransfers = allTransfers.Where(x => x.Status == TransferStatus.Error && x.Progress == 1).OrderBy(y => y.AlbumId).ToList();
                if (completedTransfers == null || completedTransfers.Count == 0) return false;

                var albumId = completedTransfers[0].AlbumId;
                List<TransferItemExt> uploaded = new List<TransferItemExt>();
                var albumMedias = new List<Media>();

                foreach (var transfer in completedTransfers)
                {
                    // Flushes the previous album's group when the album id changes. For example,
                    // ids a, a, b flush two media for a when b is reached, and b after the loop. A
                    // null result counts as nothing uploaded.
                    if (!string.Equals(transfer.AlbumId, albumId))
                    {
                        uploaded.AddRange(await RemovePhotosUploaded(ct, albumMedias, albumId, allowNetwork) ?? new List<TransferItemExt>());
                        albumId = transfer.AlbumId;
                        albumMedias.Clear();
                    }

                    // Media no longer present on the device are not checked.
                    var media = await App.Services.GetService<IMediaReader>().GetPhoto(transfer.LocalId);
                    if (media != null)
                    {
                        albumMedias.Add(media);
                    }
                }

                if (albumMedias.Count > 0)
                {
                    uploaded.AddRange(await RemovePhotosUploaded(ct, albumMedias, albumId, allowNetwork) ?? new List<TransferItemExt>());
                }

                if (uploaded != null && uploaded.Count > 0)
                {
                    // If the manager is not ready within 30 seconds, the method returns false
                    // without removing errors or calling SetNoProgressToErrorTransfers.
                    if (!await WaitTransferManagerReady(30)) return false;

                    foreach (var t in uploaded)
                    {
                        var errorTransfer = allTransfers?.FirstOrDefault(x =>
                            x.Status == TransferStatus.Error &&
                            (x.LocalId?.Equals(t.LocalId) ?? false) &&
                            (x.AlbumId?.Equals(t.AlbumId) ?? false));

                        if (errorTransfer != null)
                        {
                            await App.TransferManager.RemoveError(errorTransfer);
                        }
                    }

                    result = true;
                }

                await App.Database.SetNoProgressToErrorTransfers(App.CurrentUserPrefs.UserEmail);
            }
            catch (Exception ex)
            {
                App.Analytics?.LogException("CheckErrorTransfers", ex);
            }

            return result;
        }
    }
}
