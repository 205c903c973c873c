/*
 * Scans the device's MediaStore for images and videos, groups them into albums by bucket and
 * caches the result, so later album and photo lookups are served from memory. GetAlbumsList fills
 * the shared _allAlbums cache under a one-slot semaphore and sets _allRead when a scan ends;
 * GetAlbumPhotos and GetPhoto poll that flag before they read the cache. Each scan first caches a
 * synthetic all-files album holding every scanned item, then one album per bucket. The same class
 * also deletes media, copies downloaded files into the shared gallery and reports download and
 * cache folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.Provider;
using CommunityToolkit.Mvvm.Messaging;
using Java.IO;
using File = Java.IO.File;
using Java.Nio.FileNio;
using Lorvevo.Core.Resources;
using Lorvevo.Maui.Messages;
using Lorvevo.Services;
using Lorvevo.Models;
using Lorvevo.Models.Database;

namespace Lorvevo.Maui.Droid.Services
{
    public class MediaReader_droid : IMediaReader
    {
        /// <summary>
        /// One-slot semaphore so only one scan rebuilds _allAlbums at a time; a second caller
        /// waits, then gets the freshly cached list unless it asked for a refresh.
        /// </summary>
        private SemaphoreSlim _readingSem = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Set to true whenever GetAlbumsList finishes or is denied permission; the lookup methods
        /// wait on it, so it is reset to false before the cache is cleared for a new scan.
        /// </summary>
        private bool _allRead = false;
        /// <summary>
        /// Each tuple pairs an album with its media list; index 0 is the all-files album, which
        /// GetPhoto searches.
        /// </summary>
        private List<Tuple<Album, List<Media>>> _allAlbums = new List<Tuple<Album, List<Media>>>();
        private Android.Content.Context _context;
        /// <summary>
        /// Falls back lazily to the application context when none has been assigned; the getter is
        /// private, so only this class reads it.
        /// </summary>
        public Android.Content.Context Context
        {
            private get
            {
                if (_context == null)
                {
                    _context = Android.App.Application.Context;
                }
                return _context;
            }
            set => _context = value;
        }

        /// <summary>
        /// Returns the cached albums unless refresh is set or the cache is empty; otherwise it
        /// rescans MediaStore on a worker thread. Without permission it returns null and marks the
        /// cache as read so waiting lookups stop polling. Errors during the scan are logged, and
        /// whatever albums were collected up to that point are still returned.
        /// </summary>
        public async Task<List<Album>> GetAlbumsList(bool refresh)
        {
            Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 1");
            var permission = await UtilsMobile.CheckPermissions(false);
            Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 2");
            if (!permission)
            {
                _allRead = true;
                return null;
            }
            await _readingSem.WaitAsync();
            Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 3");

            if (refresh || _allAlbums == null || !_allAlbums.Any())
            {
                _allRead = false;
                _allAlbums = new List<Tuple<Album, List<Media>>>();
            }
            else
            {
                // The semaphore must be released on this early return, because the finally below
                // only covers the scan path.
                _readingSem.Release();
                return _allAlbums.Select(x => x.Item1).ToList();
            }
            Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 4");

            var listAlbum = new List<Album>();
            try
            {
                await Task.Run(() =>
                {

                    Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 5");
                    // Synthetic album that collects every row; its Count is filled in after the
                    // loop.
                    Album a = new Album(CommonStrings.all_files, 0, "ALL_PHOTOS_ALBUM", AlbumTypeEnum.AllPhotos, "ALL_PHOTOS_ALBUM");
                    listAlbum.Add(a);
                    var listMedia = new List<Media>();
                    _allAlbums.Add(new Tuple<Album, List<Media>>(a, listMedia));

                    string[] columns = { "_id", "bucket_id", "bucket_display_name",
                        "_data", "date_modified", "date_added", "datetaken", "_size",
                        "duration", "media_type", "mime_type", "orientation"
                    };
                    // Restricts the query to rows whose media type is image or video, so other
                    // files are left out.
                    string selection = $"{Android.Provider.MediaStore.Files.FileColumns.MediaType}={Android.Provider.MediaStore.Files.FileColumns.MediaTypeImage} OR " +
                    @$"{Android.Provider.MediaStore.Files.FileColumns.MediaType}={Android.Provider.MediaStore.Files.FileColumns.MediaTypeVideo}";

                    Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 6");
                    // Sorting by bucket_id makes all rows of one bucket arrive one after another,
                    // which the grouping below relies on.
                    ICursor cursor = Context.ContentResolver.Query(MediaStore.Files.GetContentUri("external"), columns,
                                     selection, null, "bucket_id");
                    Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 7");
                    // Column indexes are looked up once by name and reused for each row.
                    int colonneIndex = cursor.GetColumnIndex(columns[0]);
                    int colonneData = cursor.GetColumnIndex(columns[3]);
                    int colonneDateModified = cursor.GetColumnIndex(columns[4]);
                    int colonneDateAdded = cursor.GetColumnIndex(columns[5]);
                    int colonneDateTaken = cursor.GetColumnIndex(columns[6]);
                    int colonneBucketId = cursor.GetColumnIndex(columns[1]);
                    int colonneBucketDisplayName = cursor.GetColumnIndex(columns[2]);
                    int colonneSize = cursor.GetColumnIndex(columns[7]);
                    int colonneDuration = cursor.GetColumnIndex(columns[8]);
                    int colonneMediaType = cursor.GetColumnIndex(columns[9]);
                    int colonneOrientation = cursor.GetColumnIndex(columns[11]);

                    Album aRec = null;
                    List<Media> listMediaRec = null;
                    string bucketId = string.Empty;

                    while (cursor != null && cursor.MoveToNext())
                    {
                        try
                        {
                            long id = cursor.GetLong(colonneIndex);
                            string curBucketId = cursor.GetString(colonneBucketId);
                            string bucketName = cursor.GetString(colonneBucketDisplayName);
                            string data = cursor.GetString(colonneData);
                            double dateM = cursor.GetDouble(colonneDateModified);
                            // datetaken is stored in milliseconds while date_modified and
                            // date_added are in seconds, so it is scaled to seconds; for example
                            // 5000 becomes 5.
                            double dateTaken = cursor.GetDouble(colonneDateTaken) / 1000;
                            double dateAdded = cursor.GetDouble(colonneDateAdded);
                            long size = cursor.GetLong(colonneSize);
                            File file = new File(data);
                            double duration = cursor.GetDouble(colonneDuration);
                            double mediaType = cursor.GetDouble(colonneMediaType);
                            int orientation = cursor.GetInt(colonneOrientation);

                            // Rows without a bucket name are dropped entirely, so they appear
                            // neither in the all-files album nor in any bucket album.
                            if (bucketName == null)
                            {
                                continue;
                            }

                            // A change of bucket id closes the album being built: it is cached,
                            // its Count is set from its media list and it is added to the returned
                            // list, then a new album starts for the new bucket.
                            if (curBucketId != bucketId)
                            {
                                bucketId = curBucketId;
                                if (aRec != null)
                                {
                                    _allAlbums.Add(new Tuple<Album, List<Media>>(aRec, listMediaRec));
                                    aRec.Count = listMediaRec.Count;
                                    listAlbum.Add(aRec);
                                }
                                AlbumTypeEnum al = AlbumTypeEnum.UserAlbum;
                                // Buckets named Camera or Screenshots, in any letter case, are
                                // typed as system albums; all others are user albums.
                                if (IsSystemFolder(bucketName))
                                {
                                    al = AlbumTypeEnum.SystemAlbum;
                                }
                                aRec = new Album(bucketName, 0, curBucketId, al, curBucketId);
                                listMediaRec = new List<Media>();
                            }

                            // 3 is the MediaStore value for video, matching MediaTypeVideo in the
                            // selection; every other row is treated as a photo.
                            var isVideo = (int)mediaType == 3;

                            // UniqueId keeps the MediaStore _id, which DeleteFiles and GetPhoto
                            // use later. FolderPath drops the leading slash and the file name and
                            // spaces the separators, so /storage/emulated/0/DCIM/Camera/a.jpg
                            // gives storage / emulated / 0 / DCIM / Camera.
                            var m = new Media
                            {
                                MediaLoader = new MediaLoader_droid(id,
                                    Android.Net.Uri.FromFile(file),
                                    orientation,
                                    isVideo ? MediaType.Video : MediaType.Photo),
                                ModificationDate = UnixTimeStampToDateTime(dateM),
                                AddedDate = UnixTimeStampToDateTime(dateAdded),
                                DateTaken = UnixTimeStampToDateTime(dateTaken),
                                FileName = file.Name,
                                FileNameOriginal = file.Name,
                                Name = System.IO.Path.GetFileNameWithoutExtension(file.Name),
                                Extension = System.IO.Path.GetExtension(file.Name).TrimStart('.'),
                                LastModificationDate = UnixTimeStampToDateTime(dateM),
                                Size = size,
                                UniqueId = id.ToString(),
                                Duration = duration,
                                MediaType = isVideo ? MediaType.Video : MediaType.Photo,
                                Orientation = orientation,
                                FilePath = Android.Net.Uri.FromFile(file).Path,
                                FolderPath = (Android.Net.Uri.FromFile(file).Path.Substring(1).Replace("/" + file.Name, "")).Replace("/", " / ")
                            };
                            // Each item goes into both its bucket album and the all-files album.
                            listMediaRec.Add(m);
                            listMedia.Add(m);
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged and skipped without ending the scan.
                            App.Analytics.LogException("GetAlbumsList", ex);
                        }
                    }
                    Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 8");
                    a.Count = listMedia.Count;
                    // The last bucket is not followed by a change of id, so it is flushed here.
                    if (aRec != null)
                    {
                        _allAlbums.Add(new Tuple<Album, List<Media>>(aRec, listMediaRec));
                        aRec.Count = listMediaRec.Count;
                        listAlbum.Add(aRec);
                    }

                    if (cursor != null)
                    {
                        cursor.Close();
                        cursor.Dispose();
                    }
                });
                Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader 9");
                _allRead = true;
            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("SyncFoldersWorker", "** Media Reader Ex: " + e.ToString());
                App.Analytics.LogException("MediaReader.GetAlbumsList", e);
            }
            finally
            {
                // Setting _allRead and releasing the semaphore here covers both success and
                // failure, so pollers and later callers are not left blocked by a scan that threw.
                _allRead = true;
                _readingSem.Release();
            }

            return listAlbum;
        }

        

        /// <summary>
        /// Reports no pending library change, whatever object is passed.
        /// </summary>
        public bool CheckLibraryNeedsUpdate(object changes)
        {
            return false;
        }

        private bool IsSystemFolder(string name)
        {
            return name.ToLower().Equals("camera") || name.ToLower().Equals("screenshots");
        }

        /// <summary>
        /// Polls every 100 ms until a scan has finished, then returns the media list cached for the
        /// album with the same Id, or null when none matches.
        /// </summary>
        public async Task<List<Media>> GetAlbumPhotos(Album album)
        {
            while (!_allRead)
            {
                await Task.Delay(100);
            }
            List<Media> photos = null;
            await Task.Run(() =>
            {
                photos = _allAlbums.FirstOrDefault(x => x.Item1.Id.Equals(album.Id))?.Item2;
            });
            return photos;
        }

        /// <summary>
        /// Waits like GetAlbumPhotos, then searches by MediaStore id only in the all-files album at
        /// index 0, which holds every scanned item.
        /// </summary>
        public async Task<Media> GetPhoto(string localId)
        {
            while (!_allRead)
            {
                await Task.Delay(100);
            }
            Media photo = null;
            if (_allAlbums.Count > 0)
            {
                photo = _allAlbums[0].Item2.FirstOrDefault(p => p.UniqueId.Equals(localId));
            }
            return photo;
        }

        /// <summary>
        /// On Android 11 and later, builds content URIs from each item's MediaStore id, asks the
        /// user to confirm the deletion through a system request and waits for the result message.
        /// On older versions, deletes the rows whose file path matches FilePath and sums the
        /// counts. An exception yields 0 on the newer path and the running total on the older one.
        /// </summary>
        public async Task<int> DeleteFiles(List<Media> medias)
        {
            var deletedCount = 0;
            try
            {
                await Task.Run(async () =>
                {
                    if (OperatingSystem.IsAndroidVersionAtLeast(30))
                    {
                        // From Android 11
                        List<Android.Net.Uri> lui = new List<Android.Net.Uri>();
                        foreach (Media m in medias)
                        {
                            if (m.MediaType == MediaType.Photo)
                            {
                                // Photos and videos live in different MediaStore tables, so the
                                // URI is built from the matching external content path plus the
                                // id.
                                lui.Add(Android.Net.Uri.Parse("content://media" + MediaStore.Images.Media.ExternalContentUri.Path + "/" + m.UniqueId));
                            }
                            else
                            {
                                lui.Add(Android.Net.Uri.Parse("content://media" + MediaStore.Video.Media.ExternalContentUri.Path + "/" + m.UniqueId));
                            }
                        }
                        try
                        {
                            var tcs = new TaskCompletionSource<int>();

                            // The handler completes the wait only for a message whose Value is 0,
                            // taking its DeletedCount; the registration is removed in the finally
                            // so a later call can register again.
                            WeakReferenceMessenger.Default.Register<AndroidMessage>(this, (r, m) =>
                            {
                                if ((int)m.Value == 0)
                                {
                                    tcs.SetResult(m.DeletedCount);
                                }
                            });
                            Android.App.PendingIntent pi = MediaStore.CreateDeleteRequest(Context.ContentResolver, lui);
                            // The request code adds the number of URIs to a fixed base; the
                            // confirmation result comes back through the activity, not as a return
                            // value here.
                            MainActivity.Current.StartIntentSenderForResult(pi.IntentSender, 88000000 + lui.Count, null, 0,
                                0, 0, null);

                            // Suspends this worker until the matching message arrives.
                            deletedCount = await tcs.Task;
                        }
                        catch (Exception)
                        {
                            deletedCount = 0;
                        }
                        finally
                        {
                            WeakReferenceMessenger.Default.Unregister<AndroidMessage>(this);
                        }
                    }
                    else
                    {
                        // Android 10 and older versions
                        string where = MediaStore.Files.FileColumns.Data + "=?";
                        var tableUri = MediaStore.Files.GetContentUri("external");
                        foreach (Media m in medias)
                        {
                            String[] selectionArgsPdf = new String[] { m.FilePath };
                            // Older versions delete by the _data path column; each call returns
                            // how many rows it removed.
                            deletedCount += Context.ContentResolver.Delete(tableUri, where, selectionArgsPdf);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                App.Analytics.LogException("MediaReader.DeleteFiles", e);
            }
            return deletedCount;
        }

        /// <summary>
        /// Adds the seconds to the Unix epoch in UTC and converts the result to local time; for
        /// example 86400 gives one day after the epoch, in local time. If the value is out of
        /// range, the epoch itself is returned, still in UTC.
        /// </summary>
        public DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            try
            {
                dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            }
            catch (Exception) { }

            return dtDateTime;
        }

        /// <summary>
        /// On Android 10 and later, copies the file into the shared Downloads collection in 1 KB
        /// chunks and then deletes the source file. On older versions, registers the existing path
        /// with MediaStore, either as an mp4 video or through InsertImage for images.
        /// </summary>
        public async Task AddToGallery(string filePath, bool isVideo, TransferItemExt transfer)
        {
            await Task.Run(() =>
            {
                if (OperatingSystem.IsAndroidVersionAtLeast(29))
                {
                    ContentResolver resolver = Context.ContentResolver;
                    ContentValues contentValues = new ContentValues();
                    File file = new File(filePath);

                    contentValues.Put(MediaStore.IMediaColumns.DisplayName, file.Name);
                    contentValues.Put(MediaStore.IMediaColumns.MimeType, Files.ProbeContentType(file.ToPath()));
                    contentValues.Put(MediaStore.MediaColumns.Size, file.Length());

                    global::Android.Net.Uri myUri = resolver.Insert(MediaStore.Downloads.ExternalContentUri, contentValues);

                    var stream = resolver.OpenOutputStream(myUri);
                    byte[] buf = new byte[1024];
                    int len;
                    FileInputStream fileInputStream = new FileInputStream(file.AbsoluteFile);
                    // Read returns -1 at the end of the stream; each write copies only the len
                    // bytes actually read.
                    while ((len = fileInputStream.Read(buf)) != -1)
                    {
                        stream?.Write(buf, 0, len);
                    }
                    stream?.Flush();
                    stream?.Close();
                    fileInputStream.Close();
                    // The source is deleted after copying, so on these versions filePath no longer
                    // exists once this returns.
                    file.Delete();
                }
                else
                {
                    if (isVideo)
                    {
                        var values = new ContentValues(3);
                        values.Put(MediaStore.IMediaColumns.MimeType, "video/mp4");
                        values.Put(MediaStore.MediaColumns.Data, filePath);
                        Context.ContentResolver.Insert(MediaStore.Video.Media.ExternalContentUri, values);
                    }
                    else
                    {
                        try
                        {
                            global::Android.Provider.MediaStore.Images.Media.InsertImage(Context.ContentResolver, filePath,
                            null, null);
                        }
                        catch (Exception ex)
                        {
                            // Image insertion failures are logged here rather than thrown to the
                            // caller.
                            App.Analytics?.LogException("MediaStore.Images.Media.InsertImage", ex);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns the app-specific external files folder named Lorvevo.
        /// </summary>
        public string GetDownloadFolder()
        {
            return Context.GetExternalFilesDir("Lorvevo").ToString();
        }

        /// <summary>
        /// Collects every external cache directory first, then the internal cache directory, and
        /// skips either one when the platform returns null.
        /// </summary>
        public List<string> GetCacheFolders()
        {
            var folders = new List<string>();
            var cachesExternalFolders = Context.GetExternalCacheDirs();
            if (cachesExternalFolders != null)
                folders.AddRange(cachesExternalFolders.Select(x => x.AbsolutePath));

            var cachesFolder = Context.CacheDir;
            if (cachesFolder != null)
                folders.Add(cachesFolder.AbsolutePath);

            return folders;
        }
    }
}
