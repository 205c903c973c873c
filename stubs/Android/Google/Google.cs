// Stands in for Google Play services (Tasks, Cast options), Firebase (App, Analytics, Remote Config), Material's
// Snackbar, Guava's ListenableFuture and Xamarin.Android.Net of the Xamarin bindings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Android.Content;
using Android.StandIn;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener : Runtime.IJavaObject
    {
        void OnComplete(Task task);
    }

    /// <summary>A Play-services task: completes once (result or exception) and then calls its listeners on the main thread.</summary>
    public class Task : Java.Lang.Object
    {
        readonly List<IOnCompleteListener> _listeners = new();

        public bool IsComplete { get; private set; }
        public bool IsCanceled { get; private set; }
        public bool IsSuccessful => IsComplete && !IsCanceled && Exception == null;
        public Java.Lang.Object Result { get; private set; }
        public Java.Lang.Exception Exception { get; private set; }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            lock (_listeners)
            {
                if (!IsComplete) { _listeners.Add(listener); return this; }
            }
            Device.Post(() => listener.OnComplete(this));
            return this;
        }

        internal void Complete(Java.Lang.Object result = null, Java.Lang.Exception exception = null, bool canceled = false)
        {
            IOnCompleteListener[] listeners;
            lock (_listeners)
            {
                if (IsComplete) return;
                Result = result; Exception = exception; IsCanceled = canceled; IsComplete = true;
                listeners = _listeners.ToArray();
                _listeners.Clear();
            }
            foreach (var l in listeners) Device.Post(() => l.OnComplete(this));
        }

        internal static Task FromResult(Java.Lang.Object result) { var t = new Task(); t.Complete(result); return t; }
    }
}

namespace Android.Gms.Common.Images
{
    public class WebImage : Java.Lang.Object
    {
        public WebImage(Android.Net.Uri url, int width = 0, int height = 0) { Url = url; Width = width; Height = height; }
        public Android.Net.Uri Url { get; }
        public int Width { get; }
        public int Height { get; }
    }
}

namespace Android.Gms.Common.Apis
{
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(string message) : base(message) { }
    }
}

namespace Android.Gms.Cast
{
    public class LaunchOptions : Java.Lang.Object
    {
        public bool RelaunchIfRunning { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly LaunchOptions _o = new();
            public Builder SetRelaunchIfRunning(bool relaunch) { _o.RelaunchIfRunning = relaunch; return this; }
            public LaunchOptions Build() => _o;
        }
    }

    public class MediaMetadata : Java.Lang.Object
    {
        public IList<Common.Images.WebImage> Images { get; } = new List<Common.Images.WebImage>();
        public bool HasImages => Images.Count > 0;
        public void AddImage(Common.Images.WebImage image) => Images.Add(image);
    }
}

namespace Android.Gms.Cast.Framework
{
    public interface IOptionsProvider : Runtime.IJavaObject
    {
        CastOptions GetCastOptions(Context context);
        IList<SessionProvider> GetAdditionalSessionProviders(Context context);
    }

    public abstract class SessionProvider : Java.Lang.Object { }

    public class CastOptions : Java.Lang.Object
    {
        public string ReceiverApplicationId { get; private set; }
        public LaunchOptions LaunchOptions { get; private set; }
        public Media.CastMediaOptions CastMediaOptions { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly CastOptions _o = new();
            public Builder SetReceiverApplicationId(string applicationId) { _o.ReceiverApplicationId = applicationId; return this; }
            public Builder SetLaunchOptions(LaunchOptions launchOptions) { _o.LaunchOptions = launchOptions; return this; }
            public Builder SetCastMediaOptions(Media.CastMediaOptions mediaOptions) { _o.CastMediaOptions = mediaOptions; return this; }
            public CastOptions Build() => _o;
        }
    }
}

namespace Android.Gms.Cast.Framework.Media
{
    public class ImageHints : Java.Lang.Object
    {
        public ImageHints(int type, int widthInPixels, int heightInPixels) { Type = type; WidthInPixels = widthInPixels; HeightInPixels = heightInPixels; }
        public int Type { get; }
        public int WidthInPixels { get; }
        public int HeightInPixels { get; }
    }

    public abstract class ImagePicker : Java.Lang.Object
    {
        public const int ImageTypeNotificationThumbnail = 2, ImageTypeExpandedControllerBackground = 4;
        public virtual Common.Images.WebImage OnPickImage(MediaMetadata mediaMetadata, ImageHints imageHints) =>
            mediaMetadata?.HasImages == true ? mediaMetadata.Images[0] : null;
    }

    public class MediaIntentReceiver : Java.Lang.Object
    {
        public const string ActionTogglePlayback = "com.google.android.gms.cast.framework.action.TOGGLE_PLAYBACK";
        public const string ActionStopCasting = "com.google.android.gms.cast.framework.action.STOP_CASTING";
        public const string ActionSkipNext = "com.google.android.gms.cast.framework.action.SKIP_NEXT";
    }

    public class NotificationOptions : Java.Lang.Object
    {
        public IList<string> Actions { get; private set; } = new List<string>();
        public int[] CompatActionIndices { get; private set; } = Array.Empty<int>();

        public class Builder : Java.Lang.Object
        {
            readonly NotificationOptions _o = new();
            public Builder SetActions(IList<string> actions, int[] compatActionIndices) { _o.Actions = actions; _o.CompatActionIndices = compatActionIndices; return this; }
            public NotificationOptions Build() => _o;
        }
    }

    public class CastMediaOptions : Java.Lang.Object
    {
        public ImagePicker ImagePicker { get; private set; }
        public NotificationOptions NotificationOptions { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly CastMediaOptions _o = new();
            public Builder SetImagePicker(ImagePicker imagePicker) { _o.ImagePicker = imagePicker; return this; }
            public Builder SetNotificationOptions(NotificationOptions notificationOptions) { _o.NotificationOptions = notificationOptions; return this; }
            public CastMediaOptions Build() => _o;
        }
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp _instance;
        /// <summary>
        /// Without an earlier InitializeApp this throws a plain Java.Lang.Exception, where Firebase
        /// throws IllegalStateException.
        /// </summary>
        public static FirebaseApp Instance => _instance ?? throw new Java.Lang.Exception("Default FirebaseApp is not initialized in this process " + Device.PackageName);
        public static FirebaseApp InitializeApp(Context context) => _instance ??= new FirebaseApp();
    }
}

namespace Firebase.Analytics
{
    /// <summary>Analytics events are kept in Device.AnalyticsEvents (and printed when Device.Verbose).</summary>
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics Instance = new();
        public string UserId { get; private set; }
        public static FirebaseAnalytics GetInstance(Context context) => Instance;
        public void SetUserId(string id) => UserId = id;

        public void LogEvent(string name, Android.OS.Bundle parameters)
        {
            var values = new Dictionary<string, string>();
            if (parameters != null) foreach (var k in parameters.KeySet()) values[k] = parameters.Get(k)?.ToString();
            Device.AnalyticsEvents.Enqueue((name, values));
            if (Device.Verbose) Device.Print("analytics " + name + " " + parameters);
        }
    }
}

namespace Firebase.RemoteConfig
{
    /// <summary>Remote config with no server: values are those set through Values (empty strings otherwise), which start
    /// from $LORVEVO_REMOTE_CONFIG ("Key=value;Key2=value2", e.g. "MaintenanceMode=true").</summary>
    public class FirebaseRemoteConfig : Java.Lang.Object
    {
        public static FirebaseRemoteConfig Instance { get; } = new();
        public static Dictionary<string, string> Values { get; } = (Environment.GetEnvironmentVariable("LORVEVO_REMOTE_CONFIG") ?? "")
            .Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).Where(p => p.Length == 2)
            .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
        readonly Dictionary<string, string> _active = new();

        public Android.Gms.Tasks.Task Reset() { lock (_active) _active.Clear(); return Android.Gms.Tasks.Task.FromResult(null); }

        public Android.Gms.Tasks.Task FetchAndActivate()
        {
            lock (_active)
            {
                _active.Clear();
                lock (Values) foreach (var kv in Values) _active[kv.Key] = kv.Value;
            }
            // The task's result is always true here, whereas Firebase gives false when the fetched
            // values were already active.
            return Android.Gms.Tasks.Task.FromResult(true);
        }

        public string GetString(string key) { lock (_active) return _active.TryGetValue(key, out var v) ? v : ""; }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthShort = -1, LengthLong = 0, LengthIndefinite = -2;
    }
}

namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture : global::Android.Runtime.IJavaObject
    {
        bool IsCancelled { get; }
        bool IsDone { get; }
        Java.Lang.Object Get();
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>The Android HTTP handler: .NET's own handler with Android's ConnectTimeout/ReadTimeout knobs.</summary>
    public class AndroidMessageHandler : HttpClientHandler
    {
        /// <summary>
        /// Neither timeout is used by this stub, so requests follow only the inherited
        /// HttpClientHandler behaviour, while the real handler applies both timeouts to its
        /// connections.
        /// </summary>
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(120);
        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromSeconds(100);
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Android.Webkit
{
    public static class MimeTypeMap
    {
        public static string GetMimeTypeFromExtension(string extension) => MimeTypes.FromPath("." + extension);
    }
}

namespace Android.Services.Media
{
    // named as the app's `using static` names it; Android's own is Android.Service.Media.MediaBrowserService
    public abstract class MediaBrowserService : Android.App.Service { }
}
