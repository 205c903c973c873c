// Stands in for the list, video, remote-view and toast widgets of Android.Widget and for Android.Media.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Media;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context) { }
        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
        public event EventHandler<ScrollEventArgs> Scroll;
        public bool VerticalScrollBarEnabled { get; set; } = true;
        public int FirstVisiblePosition { get; protected set; }

        /// <summary>A scroll gesture on the list: state changes (touch scroll, idle) and the visible window moves.</summary>
        public void ScrollTo(int firstVisiblePosition)
        {
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.TouchScroll));
            FirstVisiblePosition = Math.Max(0, firstVisiblePosition);
            OnScrolled();
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
        }

        /// <summary>
        /// The total item count is always reported as 0 in this stub, unlike Android, which passes
        /// the adapter's item count; the visible count is the number of child rows currently
        /// realised.
        /// </summary>
        protected virtual void OnScrolled() => Scroll?.Invoke(this, new ScrollEventArgs(this, FirstVisiblePosition, ChildCount, 0));

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            { View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount; }
            public AbsListView View { get; }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }
    }

    /// <summary>A list that asks its adapter for the rows in its visible window (VisibleRows from FirstVisiblePosition), recycling views by type.</summary>
    public class ListView : AbsListView
    {
        IListAdapter _adapter;
        readonly Action _observer;

        public ListView(Context context) : base(context) { _observer = Realize; }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { _observer = Realize; }

        /// <summary>
        /// The visible window is a fixed number of rows shared by every list, unlike Android, where
        /// it follows the list's height and row heights; with 12 and a first position of 5, rows 5
        /// to 16 are realised.
        /// </summary>
        public static int VisibleRows { get; set; } = 12;
        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterDataSetObserver(_observer);
                _adapter = value;
                _adapter?.RegisterDataSetObserver(_observer);
                FirstVisiblePosition = 0;
                Realize();
            }
        }

        public int Count => _adapter?.Count ?? 0;

        protected override void OnScrolled()
        {
            Realize();
            base.OnScrolled();
        }

        void Realize()
        {
            var old = Children.ToList();
            foreach (var c in old) RemoveView(c);
            if (_adapter == null) return;
            var recycled = old.GroupBy(v => v.Tag_ViewType).ToDictionary(g => g.Key, g => new Queue<View>(g));
            var end = Math.Min(_adapter.Count, FirstVisiblePosition + VisibleRows);
            for (int i = FirstVisiblePosition; i < end; i++)
            {
                var type = _adapter.GetItemViewType(i);
                var convert = recycled.TryGetValue(type, out var q) && q.Count > 0 ? q.Dequeue() : null;
                var row = _adapter.GetView(i, convert, this);
                if (row == null) continue;
                row.Tag_ViewType = type;
                if (row.Parent is ViewGroup p) p.RemoveView(row);
                AddView(row);
            }
        }

        /// <summary>The row view showing adapter position <paramref name="position"/>, if it is in the visible window.</summary>
        public View GetRowView(int position) => GetChildAt(position - FirstVisiblePosition);
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
    }

    public class HeaderViewListAdapter : Java.Lang.Object, IListAdapter
    {
        /// <summary>
        /// The header and footer views are dropped: count, positions and views all come straight
        /// from the wrapped adapter, unlike Android, where headers and footers are counted and take
        /// the first and last positions.
        /// </summary>
        public HeaderViewListAdapter(IList<View> headerViewInfos, IList<View> footerViewInfos, IListAdapter adapter) { WrappedAdapter = adapter; }
        public IListAdapter WrappedAdapter { get; }
        public int Count => WrappedAdapter?.Count ?? 0;
        public int ViewTypeCount => WrappedAdapter?.ViewTypeCount ?? 1;
        public bool HasStableIds => WrappedAdapter?.HasStableIds ?? false;
        public bool IsEmpty => Count == 0;
        public Java.Lang.Object GetItem(int position) => WrappedAdapter?.GetItem(position);
        public long GetItemId(int position) => WrappedAdapter?.GetItemId(position) ?? position;
        public int GetItemViewType(int position) => WrappedAdapter?.GetItemViewType(position) ?? 0;
        public View GetView(int position, View convertView, ViewGroup parent) => WrappedAdapter?.GetView(position, convertView, parent);
        public bool AreAllItemsEnabled() => WrappedAdapter?.AreAllItemsEnabled() ?? true;
        public bool IsEnabled(int position) => WrappedAdapter?.IsEnabled(position) ?? true;
        public void RegisterDataSetObserver(Action observer) => WrappedAdapter?.RegisterDataSetObserver(observer);
        public void UnregisterDataSetObserver(Action observer) => WrappedAdapter?.UnregisterDataSetObserver(observer);
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context) { }
        public IMediaPlayerControl Player { get; private set; }
        public View Anchor { get; private set; }
        public bool IsShowing { get; private set; }
        public void SetMediaPlayer(IMediaPlayerControl player) => Player = player;
        public void SetAnchorView(View view) => Anchor = view;
        /// <summary>
        /// The controller stays shown until Hide in this stub, and the timeout is ignored; Android
        /// hides it after about three seconds by default, or after the given timeout.
        /// </summary>
        public void Show() => IsShowing = true;
        public void Show(int timeout) => IsShowing = true;
        public void Hide() => IsShowing = false;

        public interface IMediaPlayerControl : Runtime.IJavaObject
        {
            int Duration { get; }
            int CurrentPosition { get; }
            bool IsPlaying { get; }
            int BufferPercentage { get; }
            void Start();
            void Pause();
            void SeekTo(int pos);
            bool CanPause();
            bool CanSeekBackward();
            bool CanSeekForward();
        }
    }

    /// <summary>A video view without a decoder: a file (or a downloaded URL) with a readable MP4/MOV header is
    /// "prepared" with its real duration and size, then plays by the clock; anything else fails like an unsupported file.</summary>
    public class VideoView : SurfaceView, MediaController.IMediaPlayerControl
    {
        MediaPlayer.IOnPreparedListener _prepared;
        MediaPlayer.IOnErrorListener _error;
        MediaPlayer.IOnInfoListener _info;
        readonly Stopwatch _clock = new();
        MediaPlayer _player;
        int _base;
        bool _started;
        int _generation;
        int _runs;
        static readonly HttpClient Http = new();

        public VideoView(Context context) : base(context) { }
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler Completion;
        public event EventHandler Prepared;
        public MediaController MediaController { get; private set; }

        public int Duration => _player?.Duration ?? -1;
        public int CurrentPosition => _player == null ? 0 : Math.Min(_player.Duration, _base + (int)_clock.ElapsedMilliseconds);
        public bool IsPlaying => _clock.IsRunning;
        public int BufferPercentage => _player == null ? 0 : 100;
        public bool CanPause() => true;
        public bool CanSeekBackward() => true;
        public bool CanSeekForward() => true;

        public void SetOnPreparedListener(MediaPlayer.IOnPreparedListener l) => _prepared = l;
        public void SetOnErrorListener(MediaPlayer.IOnErrorListener l) => _error = l;
        public void SetOnInfoListener(MediaPlayer.IOnInfoListener l) => _info = l;
        public void SetMediaController(MediaController controller) => MediaController = controller;

        public void SetVideoPath(string path) => Open(path);
        public void SetVideoURI(Android.Net.Uri uri) => Open(uri.Scheme == "file" ? uri.Path : uri.ToString());

        void Open(string source)
        {
            StopPlayback();
            var generation = ++_generation;
            Task.Run(async () =>
            {
                string file = source;
                // URLs are downloaded in full to a cache file before the video is prepared, unlike
                // Android's VideoView, which streams them.
                if (source.StartsWith("http://") || source.StartsWith("https://"))
                {
                    try
                    {
                        file = Path.Combine(Device.Dir(Device.AppDataDir, "cache", "video"), ((uint)source.GetHashCode()).ToString("x8") + ".mp4");
                        if (!File.Exists(file)) await File.WriteAllBytesAsync(file, await Http.GetByteArrayAsync(source));
                    }
                    catch (Exception) { file = null; }
                }
                var (w, h, duration) = file != null && File.Exists(file) ? MediaFiles.ReadVideo(file) : (0, 0, 0);
                Device.Post(() =>
                {
                    if (generation != _generation) return;
                    if (duration <= 0)
                    {
                        // With no error listener, or one returning false, Completion is raised at
                        // once here; Android's VideoView first shows an error dialog and calls the
                        // completion listener when it is dismissed.
                        if (_error?.OnError(new MediaPlayer(), MediaError.Unknown, file == null ? -1004 : -1010) != true) Completion?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    _player = new MediaPlayer(w, h, (int)duration);
                    _prepared?.OnPrepared(_player);
                    Prepared?.Invoke(this, EventArgs.Empty);
                    if (_started) Start();
                });
            });
        }

        public void Start()
        {
            _started = true;
            if (_player == null || _clock.IsRunning) return;
            if (CurrentPosition >= _player.Duration) { _base = 0; _clock.Reset(); }
            _clock.Start();
            _info?.OnInfo(_player, MediaInfo.VideoRenderingStart, 0);
            var generation = _generation;
            var run = ++_runs;
            void CompleteAtEnd() => Task.Delay(Math.Max(1, _player.Duration - CurrentPosition)).ContinueWith(_ => Device.Post(() =>
            {
                if (generation != _generation || run != _runs || !_clock.IsRunning) return;
                // the timer may fire a little before the clock reaches the end: wait for the rest
                if (CurrentPosition < _player.Duration) { CompleteAtEnd(); return; }
                _base = _player.Duration; _clock.Reset(); _started = false;
                Completion?.Invoke(this, EventArgs.Empty);
            }));
            CompleteAtEnd();
        }

        public void Pause()
        {
            _started = false;
            if (!_clock.IsRunning) return;
            _base = CurrentPosition;
            _clock.Reset();
        }

        public void SeekTo(int msec)
        {
            var playing = _clock.IsRunning;
            Pause();
            _base = Math.Clamp(msec, 0, Math.Max(0, _player?.Duration ?? 0));
            if (playing) Start();
        }

        /// <summary>
        /// Resume only restarts the clock in this stub; Android's VideoView reopens the video on
        /// resume.
        /// </summary>
        public void Resume() => Start();

        public void StopPlayback()
        {
            _generation++;
            _clock.Reset();
            _base = 0;
            _started = false;
            _player = null;
        }
    }

    /// <summary>Views of a notification: what is set on them is kept by view id (and printed with the notification).</summary>
    public class RemoteViews : Java.Lang.Object
    {
        readonly Dictionary<int, string> _texts = new();
        readonly Dictionary<int, ViewStates> _visibility = new();
        readonly Dictionary<int, App.PendingIntent> _clicks = new();
        readonly Dictionary<int, (int Max, int Progress, bool Indeterminate)> _progress = new();

        public RemoteViews(string packageName, int layoutId) { Package = packageName; LayoutId = layoutId; }

        public string Package { get; }
        public int LayoutId { get; }

        public void SetTextViewText(int viewId, string text) => _texts[viewId] = text;
        public void SetTextViewText(int viewId, Java.Lang.ICharSequence text) => _texts[viewId] = text?.ToString();
        public void SetViewVisibility(int viewId, ViewStates visibility) => _visibility[viewId] = visibility;
        public void SetOnClickPendingIntent(int viewId, App.PendingIntent pendingIntent) => _clicks[viewId] = pendingIntent;
        public void SetProgressBar(int viewId, int max, int progress, bool indeterminate) => _progress[viewId] = (max, progress, indeterminate);
        /// <summary>
        /// The image resource is ignored in this stub, unlike Android, where it sets the image of
        /// that view.
        /// </summary>
        public void SetImageViewResource(int viewId, int srcId) { }

        public string TextOf(int viewId) => _texts.TryGetValue(viewId, out var t) ? t : null;
        public ViewStates VisibilityOf(int viewId) => _visibility.TryGetValue(viewId, out var v) ? v : ViewStates.Visible;
        public (int Max, int Progress, bool Indeterminate)? ProgressOf(int viewId) => _progress.TryGetValue(viewId, out var p) ? p : null;
        public App.PendingIntent ClickIntentOf(int viewId) => _clicks.TryGetValue(viewId, out var p) && VisibilityOf(viewId) == ViewStates.Visible ? p : null;

        public override string ToString() =>
            string.Join(" | ", _texts.Where(t => VisibilityOf(t.Key) == ViewStates.Visible && !string.IsNullOrEmpty(t.Value)).Select(t => t.Value))
            + string.Concat(_progress.Select(p => " [" + p.Value.Progress + "/" + p.Value.Max + "]"));
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>Toasts are printed and kept in Device.Toasts.</summary>
    public class Toast : Java.Lang.Object
    {
        public Toast(Context context) { Context = context; }
        public Context Context { get; }
        public string Text { get; private set; }
        public ToastLength Duration { get; set; }
        public View View { get; set; }
        public GravityFlags Gravity { get; private set; }

        // as before API 30: the toast's default view, a text view the app may restyle
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { Text = text, Duration = duration, View = new TextView(context) { Text = text ?? "" } };
        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => MakeText(context, text?.ToString(), duration);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.Resources.GetString(resId), duration);

        public void SetText(string s) => Text = s;
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) => Gravity = gravity;
        /// <summary>
        /// Cancel does nothing here; Android hides the toast if it is showing.
        /// </summary>
        public void Cancel() { }

        public void Show()
        {
            var text = Text ?? (View as TextView)?.Text ?? FirstText(View);
            Device.Record(Device.Toasts, text, "toast (" + Duration + "): " + text + (View?.Background is ColorDrawable c ? " [background " + c.Color + "]" : ""));
        }

        static string FirstText(View v) => v switch
        {
            TextView t => t.Text,
            ViewGroup g => Enumerable.Range(0, g.ChildCount).Select(i => FirstText(g.GetChildAt(i))).FirstOrDefault(t => t != null),
            _ => null,
        };
    }
}

namespace Android.Views
{
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { }
        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ISurfaceHolder Holder { get; } = new SurfaceHolder();

        sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            public int Width { get; private set; }
            public int Height { get; private set; }
            public void SetFixedSize(int width, int height) { Width = width; Height = height; }
            public void SetSizeFromLayout() { Width = Height = 0; }
        }
    }
}

namespace Android.Media
{
    public enum MediaError { Unknown = 1, ServerDied = 100, Io = -1004, Malformed = -1007, Unsupported = -1010, TimedOut = -110 }

    public enum MediaInfo { Unknown = 1, VideoRenderingStart = 3, VideoTrackLagging = 700, BufferingStart = 701, BufferingEnd = 702, NotSeekable = 801 }

    public class MediaPlayer : Java.Lang.Object
    {
        internal MediaPlayer() { }
        internal MediaPlayer(int width, int height, int duration) { VideoWidth = width; VideoHeight = height; Duration = duration; }

        public int VideoWidth { get; }
        public int VideoHeight { get; }
        public int Duration { get; }
        public float LeftVolume { get; private set; } = 1;
        public float RightVolume { get; private set; } = 1;
        public bool Looping { get; set; }

        public void SetVolume(float leftVolume, float rightVolume) { LeftVolume = leftVolume; RightVolume = rightVolume; }
        /// <summary>
        /// The wake mode is ignored and Release does nothing in this stub; Android's MediaPlayer
        /// holds a wake lock while playing in that mode and frees the player's resources on
        /// release.
        /// </summary>
        public void SetWakeMode(Context context, OS.WakeLockFlags mode) { }
        public void Release() { }

        public interface IOnPreparedListener : Runtime.IJavaObject { void OnPrepared(MediaPlayer mp); }
        public interface IOnErrorListener : Runtime.IJavaObject { bool OnError(MediaPlayer mp, [Runtime.GeneratedEnum] MediaError what, int extra); }
        public interface IOnInfoListener : Runtime.IJavaObject { bool OnInfo(MediaPlayer mp, [Runtime.GeneratedEnum] MediaInfo what, int extra); }
        public interface IOnCompletionListener : Runtime.IJavaObject { void OnCompletion(MediaPlayer mp); }
    }

    public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }

    /// <summary>EXIF of a JPEG/TIFF file, read by the stand-in's own parser; attributes set are kept until SaveAttributes.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const string TagMake = "Make";
        public const string TagModel = "Model";
        public const string TagDatetimeOriginal = "DateTimeOriginal";
        public const string TagImageDescription = "ImageDescription";

        readonly string _path;
        readonly Dictionary<string, string> _tags;

        public ExifInterface(string filename)
        {
            if (!File.Exists(filename)) throw new Java.IO.FileNotFoundException(filename + " (No such file or directory)");
            _path = filename;
            _tags = MediaFiles.ReadExif(filename);
        }

        public string GetAttribute(string tag) => _tags.TryGetValue(tag, out var v) ? v : null;
        public int GetAttributeInt(string tag, int defaultValue) => int.TryParse(GetAttribute(tag), out var v) ? v : defaultValue;
        public double GetAttributeDouble(string tag, double defaultValue) => double.TryParse(GetAttribute(tag), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public void SetAttribute(string tag, string value) => _tags[tag] = value;

        /// <summary>Writing EXIF back is not implemented by the stand-in (the app only writes on API 24+, which this device is not).</summary>
        public void SaveAttributes() => throw new Java.IO.IOException("ExifInterface.saveAttributes is not supported on this device: " + _path);
    }

    public enum MetadataKey { Duration = 9, VideoWidth = 18, VideoHeight = 19, MimeType = 12, VideoRotation = 24 }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        string _path;
        (int Width, int Height, long DurationMs) _video;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path)) throw new Java.Lang.Exception("setDataSource failed: status = 0x80000000");
            _path = path;
            _video = MediaFiles.ReadVideo(path);
        }

        /// <summary>
        /// Rotation and all other unlisted keys give null here, whereas Android returns a video's
        /// rotation in degrees, such as "90".
        /// </summary>
        public string ExtractMetadata(MetadataKey keyCode) => _path == null ? null : keyCode switch
        {
            MetadataKey.VideoWidth => _video.Width > 0 ? _video.Width.ToString() : null,
            MetadataKey.VideoHeight => _video.Height > 0 ? _video.Height.ToString() : null,
            MetadataKey.Duration => _video.DurationMs > 0 ? _video.DurationMs.ToString() : null,
            MetadataKey.MimeType => MimeTypes.FromPath(_path),
            _ => null,
        };

        public void Release() => _path = null;
    }
}
