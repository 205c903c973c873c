// The stand-in device: its folders (LORVEVO_DEVICE_DIR), display, locale, permission grants, main-thread queue
// and what it shows the user (notifications, toasts, vibrations, logcat), recorded and printed to the console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Android.StandIn
{
    public static class Device
    {
        public const string PackageName = "com.lorvevo.app";

        static string _root;

        /// <summary>The device's storage: $LORVEVO_DEVICE_DIR (DCIM and its sub-folders are the device albums).</summary>
        public static string Root
        {
            get
            {
                if (_root == null)
                {
                    var dir = Environment.GetEnvironmentVariable("LORVEVO_DEVICE_DIR");
                    if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "lorvevo-device");
                    Directory.CreateDirectory(dir);
                    _root = Path.GetFullPath(dir);
                }
                return _root;
            }
            set => _root = value == null ? null : Path.GetFullPath(value);
        }

        public static string Dir(params string[] parts)
        {
            var p = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(p);
            return p;
        }

        internal static string AppDataDir => Dir("data", "data", PackageName);
        internal static string AppExternalDir => Dir("Android", "data", PackageName);

        // display: a 1080x2340 phone, 440 dpi
        public static int WidthPixels { get; set; } = 1080;
        public static int HeightPixels { get; set; } = 2340;
        public static float Density { get; set; } = 2.75f;
        // a launcher run sets them with LORVEVO_DARK_MODE=1, LORVEVO_LANGUAGE=fr, LORVEVO_DENIED_PERMISSIONS=android.permission.X,...
        public static bool DarkMode { get; set; } = Environment.GetEnvironmentVariable("LORVEVO_DARK_MODE") is "1" or "true";
        public static string Language { get; set; } = Environment.GetEnvironmentVariable("LORVEVO_LANGUAGE") is { Length: > 0 } l ? l : "en";
        public static int StatusBarHeightPixels => (int)(24 * Density);
        public static int NavigationBarHeightPixels => (int)(48 * Density);

        /// <summary>Permissions the user answers "deny" to; every other one is granted.</summary>
        public static HashSet<string> DeniedPermissions { get; } = new((Environment.GetEnvironmentVariable("LORVEVO_DENIED_PERMISSIONS") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

        /// <summary>
        /// Any permission not listed counts as granted, even one the app never declares; Android
        /// denies a permission missing from the manifest.
        /// </summary>
        public static bool Granted(string permission) => !DeniedPermissions.Contains(permission);

        // main thread: callbacks are posted, never run inline (as Android's looper does)
        public static SynchronizationContext MainThread { get; set; }

        public static void Post(Action action)
        {
            var ui = Microsoft.Maui.Dispatching.UiDispatcher.Main;
            var ctx = MainThread ?? (ui.Thread != null ? ui : SynchronizationContext.Current);
            // Without a context, actions run on thread-pool threads and may run at once on several
            // threads, unlike Android's main looper, which runs them one at a time on one thread.
            if (ctx != null) ctx.Post(_ => action(), null);
            else ThreadPool.QueueUserWorkItem(_ => action());
        }

        // what the user sees
        public static readonly ConcurrentQueue<string> Logcat = new();
        public static readonly ConcurrentQueue<string> Toasts = new();
        public static readonly ConcurrentQueue<long> Vibrations = new();
        public static readonly ConcurrentQueue<(string Name, IDictionary<string, string> Parameters)> AnalyticsEvents = new();
        public static bool Quiet { get; set; }
        public static bool Verbose { get; set; }

        internal static void Record<T>(ConcurrentQueue<T> list, T item, string line)
        {
            list.Enqueue(item);
            Print(line);
        }

        internal static void Print(string line)
        {
            if (!Quiet) Console.WriteLine("[android] " + line);
        }
    }

    public static class MimeTypes
    {
        static readonly Dictionary<string, string> Map = new(StringComparer.OrdinalIgnoreCase)
        {
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".gif"] = "image/gif", [".webp"] = "image/webp",
            [".bmp"] = "image/bmp", [".heic"] = "image/heic", [".heif"] = "image/heif", [".dng"] = "image/x-adobe-dng",
            [".mp4"] = "video/mp4", [".m4v"] = "video/mp4", [".3gp"] = "video/3gpp", [".mov"] = "video/quicktime",
            [".mkv"] = "video/x-matroska", [".webm"] = "video/webm", [".avi"] = "video/avi",
        };

        public static string FromPath(string path) => path != null && Map.TryGetValue(Path.GetExtension(path), out var m) ? m : null;
    }
}
