// Stands in for Android.Net.Uri, Android.Database (cursors), Android.Provider (MediaStore, Settings) and the
// ContentResolver side of Android.Content, over the stand-in device's media store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _s;
        Uri(string s) { _s = s; }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => new Uri(baseUri._s.TrimEnd('/') + "/" + pathSegment);

        public string Scheme => _s.Contains(':') ? _s.Substring(0, _s.IndexOf(':')) : null;
        public string Authority { get { var rest = AfterScheme(); return rest.StartsWith("//") ? rest.Substring(2).Split('/')[0] : null; } }
        public string Path
        {
            get
            {
                var rest = AfterScheme();
                if (rest.StartsWith("//")) { var i = rest.IndexOf('/', 2); rest = i < 0 ? "" : rest.Substring(i); }
                var q = rest.IndexOfAny(new[] { '?', '#' });
                return System.Uri.UnescapeDataString(q < 0 ? rest : rest.Substring(0, q));
            }
        }
        public string LastPathSegment => Path.TrimEnd('/').Split('/').LastOrDefault();
        public IList<string> PathSegments => Path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        string AfterScheme() => Scheme == null ? _s : _s.Substring(Scheme.Length + 1);

        public override string ToString() => _s;
        public override bool Equals(object obj) => obj is Uri u && u._s == _s;
        public override int GetHashCode() => _s.GetHashCode();
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        int ColumnCount { get; }
        int Position { get; }
        bool IsClosed { get; }
        string[] GetColumnNames();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetColumnName(int columnIndex);
        bool MoveToFirst();
        bool MoveToNext();
        bool MoveToPosition(int position);
        bool IsNull(int columnIndex);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        int GetInt(int columnIndex);
        double GetDouble(int columnIndex);
        float GetFloat(int columnIndex);
        void Close();
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<object[]> _rows = new();

        public MatrixCursor(string[] columnNames) { _columns = columnNames; }

        public void AddRow(object[] columnValues) => _rows.Add(columnValues);

        public int Count => _rows.Count;
        public int ColumnCount => _columns.Length;
        public int Position { get; private set; } = -1;
        public bool IsClosed { get; private set; }
        public string[] GetColumnNames() => (string[])_columns.Clone();
        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
        public int GetColumnIndexOrThrow(string columnName) { var i = GetColumnIndex(columnName); return i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist"); }
        public string GetColumnName(int columnIndex) => _columns[columnIndex];
        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToNext() => MoveToPosition(Position + 1);
        public bool MoveToPosition(int position)
        {
            if (IsClosed) throw new InvalidOperationException("cursor is closed");
            Position = Math.Clamp(position, -1, _rows.Count);
            return Position >= 0 && Position < _rows.Count;
        }

        object Value(int column)
        {
            if (Position < 0 || Position >= _rows.Count) throw new IndexOutOfRangeException("cursor index out of bounds: " + Position);
            if (column < 0 || column >= _columns.Length) throw new IndexOutOfRangeException("column index " + column);
            return _rows[Position][column];
        }

        public bool IsNull(int columnIndex) => Value(columnIndex) == null;
        public string GetString(int columnIndex) => Value(columnIndex) is { } v ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
        public long GetLong(int columnIndex) => Number(columnIndex, v => Convert.ToInt64(v, System.Globalization.CultureInfo.InvariantCulture));
        public int GetInt(int columnIndex) => Number(columnIndex, v => Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture));
        public double GetDouble(int columnIndex) => Number(columnIndex, v => Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture));
        public float GetFloat(int columnIndex) => (float)GetDouble(columnIndex);

        /// <summary>
        /// A value that cannot be converted, such as a non-numeric string, gives 0 in this stub,
        /// unlike Android's MatrixCursor, which throws NumberFormatException; a null value gives 0
        /// in both.
        /// </summary>
        T Number<T>(int column, Func<object, T> convert)
        {
            var v = Value(column);
            if (v == null) return default;
            try { return convert(v); } catch (FormatException) { return default; }
        }

        public void Close() => IsClosed = true;
        protected override void Dispose(bool disposing) => IsClosed = true;
    }
}

namespace Android.Content
{
    public class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new();
        public ContentValues() { }
        public ContentValues(int size) { }
        public void Put(string key, string value) => Values[key] = value;
        public void Put(string key, long value) => Values[key] = value;
        public void Put(string key, int value) => Values[key] = value;
        public void Put(string key, bool value) => Values[key] = value;
        public void Put(string key, double value) => Values[key] = value;
        public string GetAsString(string key) => Values.TryGetValue(key, out var v) ? v?.ToString() : null;
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public int Size() => Values.Count;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.WithAppendedPath(contentUri, id.ToString());
        /// <summary>
        /// A last segment that is not a number gives -1 in this stub, unlike Android, which throws
        /// NumberFormatException.
        /// </summary>
        public static long ParseId(Android.Net.Uri contentUri) => long.TryParse(contentUri.LastPathSegment, out var id) ? id : -1;
    }

    /// <summary>The content resolver of the stand-in device: the media store (content://media/external/...) only.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver() { }

        // (media type filter, downloads folder filter, row id) of a media store uri
        static (int Type, string Downloads, long Id) Table(Android.Net.Uri uri)
        {
            // Only the media authority is served, and any other uri throws here, unlike Android,
            // which hands the call to whichever provider is registered for that authority.
            if (uri?.Authority != "media") throw new Java.Lang.Exception("Unknown URL " + uri);
            var seg = uri.PathSegments.ToList();
            long id = seg.Count > 0 && long.TryParse(seg[^1], out var n) ? n : -1;
            if (id >= 0) seg.RemoveAt(seg.Count - 1);
            var kind = seg.Count > 1 ? seg[1] : "file";
            return kind switch
            {
                "images" => (MediaStoreIndex.TypeImage, null, id),
                "video" => (MediaStoreIndex.TypeVideo, null, id),
                "downloads" => (0, Path.Combine(Device.Root, "Download"), id),
                _ => (0, null, id),
            };
        }

        public Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var (type, downloads, id) = Table(uri);
            if (id >= 0)
            {
                selection = string.IsNullOrWhiteSpace(selection) ? "_id=" + id : "_id=" + id + " AND " + selection;
            }
            var rows = MediaStoreIndex.Select(type, downloads, selection, selectionArgs, sortOrder);
            // With a null projection and no matching rows, the cursor has only the _id and _data
            // columns, while Android gives every column of the table.
            var columns = projection ?? (rows.FirstOrDefault()?.Keys.ToArray() ?? new[] { "_id", "_data" });
            var cursor = new Database.MatrixCursor(columns);
            foreach (var r in rows) cursor.AddRow(columns.Select(c => r.TryGetValue(c, out var v) ? v : null).ToArray());
            return cursor;
        }

        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            var (type, _, id) = Table(url);
            if (id >= 0) where = string.IsNullOrWhiteSpace(where) ? "_id=" + id : "_id=" + id + " AND " + where;
            return MediaStoreIndex.Delete(type, where, selectionArgs);
        }

        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            var (type, downloads, _) = Table(url);
            var path = values?.GetAsString("_data");
            if (path == null)
            {
                var name = values?.GetAsString("_display_name") ?? ("file_" + DateTime.Now.Ticks);
                var folder = downloads ?? Device.Dir(type == MediaStoreIndex.TypeVideo ? "Movies" : "Pictures");
                Directory.CreateDirectory(folder);
                path = Path.Combine(folder, name);
                if (!File.Exists(path)) File.WriteAllBytes(path, Array.Empty<byte>());
            }
            if (!File.Exists(path)) return null;
            return ContentUris.WithAppendedId(url, MediaStoreIndex.Add(path));
        }

        public Stream OpenOutputStream(Android.Net.Uri uri) => File.Open(PathOf(uri), FileMode.Create, FileAccess.Write);
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(PathOf(uri));

        static string PathOf(Android.Net.Uri uri) =>
            uri.Scheme == "file" ? uri.Path : MediaStoreIndex.PathOf(ContentUris.ParseId(uri)) ?? throw new Java.IO.FileNotFoundException("No item at " + uri);

        /// <summary>
        /// The cancellation signal is ignored in this stub, whereas Android can abandon the load
        /// once it is cancelled.
        /// </summary>
        public Graphics.Bitmap LoadThumbnail(Android.Net.Uri uri, Android.Util.Size size, Android.OS.CancellationSignal signal)
        {
            var bmp = Graphics.BitmapFactory.DecodeFile(PathOf(uri), new Graphics.BitmapFactory.Options { InSampleSize = 1 });
            if (bmp == null) throw new Java.IO.IOException("cannot decode " + uri);
            return bmp.ScaledToFit(size.Width, size.Height);
        }
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind { MiniKind = 1, FullScreenKind = 2, MicroKind = 3 }
    public enum VideoThumbnailKind { MiniKind = 1, FullScreenKind = 2, MicroKind = 3 }

    public sealed class MediaStore
    {
        public const string Authority = "media";

        public interface IMediaColumns
        {
            public const string Data = "_data";
            public const string DisplayName = "_display_name";
            public const string MimeType = "mime_type";
            public const string Size = "_size";
            public const string DateAdded = "date_added";
            public const string DateModified = "date_modified";
            public const string Title = "title";
        }

        public sealed class MediaColumns
        {
            public const string Data = "_data";
            public const string DisplayName = "_display_name";
            public const string MimeType = "mime_type";
            public const string Size = "_size";
            public const string DateAdded = "date_added";
            public const string DateModified = "date_modified";
            public const string DateTaken = "datetaken";
            public const string BucketId = "bucket_id";
            public const string BucketDisplayName = "bucket_display_name";
            public const string Duration = "duration";
            public const string Orientation = "orientation";
        }

        public sealed class Files
        {
            public static Android.Net.Uri GetContentUri(string volumeName) => Android.Net.Uri.Parse("content://media/" + volumeName + "/file");

            public sealed class FileColumns
            {
                public const string MediaType = "media_type";
                public const int MediaTypeNone = 0;
                public const int MediaTypeImage = 1;
                public const int MediaTypeAudio = 2;
                public const int MediaTypeVideo = 3;
                public const string Data = "_data";
                public const string MimeType = "mime_type";
            }
        }

        public sealed class Images
        {
            public sealed class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

                /// <summary>Copies the image into Pictures and adds it to the media store; returns its content uri.</summary>
                public static string InsertImage(Content.ContentResolver cr, string imagePath, string name, string description)
                {
                    if (!File.Exists(imagePath)) throw new Java.IO.FileNotFoundException(imagePath + " (No such file or directory)");
                    var folder = Device.Dir("Pictures");
                    var target = Path.Combine(folder, Path.GetFileName(imagePath));
                    for (int i = 1; File.Exists(target); i++)
                        target = Path.Combine(folder, Path.GetFileNameWithoutExtension(imagePath) + "-" + i + Path.GetExtension(imagePath));
                    File.Copy(imagePath, target);
                    return Content.ContentUris.WithAppendedId(ExternalContentUri, MediaStoreIndex.Add(target)).ToString();
                }
            }

            public sealed class Thumbnails
            {
                /// <summary>MINI_KIND: at most 512x384; MICRO_KIND: 96x96.</summary>
                public static Graphics.Bitmap GetThumbnail(Content.ContentResolver cr, long origId, ThumbnailKind kind, Graphics.BitmapFactory.Options options)
                {
                    var path = MediaStoreIndex.PathOf(origId);
                    if (path == null || MediaStoreIndex.MediaTypeOf(path) != MediaStoreIndex.TypeImage) return null;
                    var bmp = Graphics.BitmapFactory.DecodeFile(path, options);
                    return kind == ThumbnailKind.MicroKind ? bmp?.ScaledToFit(96, 96) : bmp?.ScaledToFit(512, 384);
                }
            }
        }

        public sealed class Video
        {
            public sealed class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
            }

            public sealed class Thumbnails
            {
                /// <summary>The device has no video decoder: like a phone that cannot decode the file, it gives no thumbnail.</summary>
                public static Graphics.Bitmap GetThumbnail(Content.ContentResolver cr, long origId, VideoThumbnailKind kind, Graphics.BitmapFactory.Options options) => null;
            }
        }

        public sealed class Downloads
        {
            public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/downloads");
        }

        /// <summary>
        /// This always throws, whatever the arguments, because the fixed SdkInt is below 30, while
        /// Android on API 30 and above returns a PendingIntent.
        /// </summary>
        public static App.PendingIntent CreateDeleteRequest(Content.ContentResolver resolver, ICollection<Android.Net.Uri> uris) =>
            throw new Java.Lang.Exception("createDeleteRequest needs API 30; the stand-in device runs API " + (int)OS.Build.VERSION.SdkInt);
    }

    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionRequestScheduleExactAlarm = "android.settings.REQUEST_SCHEDULE_EXACT_ALARM";
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
    }
}
