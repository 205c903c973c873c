// Stands in for Android.Content (Context, Intent, BroadcastReceiver, SharedPreferences), Android.Content.PM and
// Android.Content.Res of Mono.Android, on the stand-in device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, Append = 32768 }

    public enum TrimMemory { Complete = 80, Moderate = 60, Background = 40, UiHidden = 20, RunningCritical = 15, RunningLow = 10, RunningModerate = 5 }

    public enum IntentFilterPriority { LowPriority = -1000, HighPriority = 1000 }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x04000000,
        ReorderToFront = 0x00020000, NoAnimation = 0x00010000, ClearTask = 0x00008000,
    }

    /// <summary>android.content.Context: the device's services, folders, preferences and the app's components.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string VibratorService = "vibrator";
        public const string VibratorManagerService = "vibrator_manager";
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string WindowService = "window";
        public const string ConnectivityService = "connectivity";
        public const string PowerService = "power";

        static readonly ConcurrentDictionary<string, Java.Lang.Object> SystemServices = new();

        protected Context() { }
        protected Context(IntPtr handle, Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Res.Resources Resources => Res.Resources.System;
        public virtual Context ApplicationContext => Application.Context ?? this;
        public virtual string PackageName => Device.PackageName;
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        /// <summary>
        /// Always null in this stub. Android's Context gives a theme.
        /// </summary>
        public virtual Res.Resources.Theme Theme => null;
        public virtual Java.IO.File CacheDir => new Java.IO.File(Device.Dir(Device.AppDataDir, "cache"));
        public virtual Java.IO.File FilesDir => new Java.IO.File(Device.Dir(Device.AppDataDir, "files"));
        public virtual Java.IO.File ExternalCacheDir => new Java.IO.File(Device.Dir(Device.AppExternalDir, "cache"));

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(type == null ? Device.Dir(Device.AppExternalDir, "files") : Device.Dir(Device.AppExternalDir, "files", type));

        /// <summary>
        /// Only one directory is returned. Android gives one per storage volume, with the primary
        /// first.
        /// </summary>
        public virtual Java.IO.File[] GetExternalCacheDirs() => new[] { ExternalCacheDir };

        public virtual string GetString(int resId) => Resources.GetString(resId);

        /// <summary>
        /// The mode is ignored. Every name maps to one shared instance per process, read from its
        /// JSON file on first open.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        /// <summary>
        /// The connectivity and power names declared above give null here. Android returns its
        /// connectivity and power managers for them.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => new Views.LayoutInflater(this),
            VibratorService => SystemServices.GetOrAdd(name, _ => new Vibrator()),
            VibratorManagerService => SystemServices.GetOrAdd(name, _ => new VibratorManager()),
            NotificationService => NotificationManager.Instance,
            AlarmService => AlarmManager.Instance,
            WindowService => (Java.Lang.Object)(this as Activity)?.WindowManager ?? new Views.WindowManager(),
            _ => null,
        };

        public virtual ComponentName StartService(Intent service) => ServiceHost.Start(this, service);
        /// <summary>
        /// This is the same as StartService. Android also requires the started service to call
        /// StartForeground within a few seconds.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent service) => ServiceHost.Start(this, service);
        public virtual bool StopService(Intent service) => ServiceHost.Stop(service);
        public virtual void SendBroadcast(Intent intent) => Receivers.Send(this, intent);

        public virtual void StartActivity(Intent intent) => ActivityHost.Start(this, intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base) { BaseContext = @base; }
        protected ContextWrapper() { }
        protected ContextWrapper(IntPtr handle, Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        public Context BaseContext { get; private set; }
        /// <summary>
        /// This replaces any earlier base context. Android throws when a base context is already
        /// set.
        /// </summary>
        protected virtual void AttachBaseContext(Context @base) => BaseContext = @base;
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { ClassName = type.FullName; Type = type; PackageName = context?.PackageName ?? Device.PackageName; }
        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
        public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
    }

    /// <summary>android.content.Intent: an action and/or an explicit component, with extras.</summary>
    public class Intent : Java.Lang.Object
    {
        Bundle _extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Intent o)
        {
            Action = o.Action; Component = o.Component; Data = o.Data; Flags = o.Flags;
            Categories.AddRange(o.Categories);
            if (o._extras != null) _extras = new Bundle(o._extras);
        }

        public string Action { get; set; }
        public ComponentName Component { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public List<string> Categories { get; } = new();
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        Bundle Put(string name, object value) { (_extras ??= new Bundle()).Values[name] = value; return _extras; }

        public Intent PutExtra(string name, string value) { Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Put(name, value); return this; }
        public Intent PutExtra(string name, long value) { Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Put(name, value); return this; }
        public Intent PutExtra(string name, double value) { Put(name, value); return this; }
        public Intent PutExtras(Bundle extras) { foreach (var kv in extras.Values) Put(kv.Key, kv.Value); return this; }

        public bool HasExtra(string name) => _extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => _extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => _extras?.GetInt(name, defaultValue) ?? defaultValue;
        public long GetLongExtra(string name, long defaultValue) => _extras?.GetLong(name, defaultValue) ?? defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.GetBoolean(name, defaultValue) ?? defaultValue;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }

        public override string ToString() => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Component != null ? "cmp=" + Component.ClassName + " " : "") + (_extras != null ? "(has extras) " : "") + "}";
    }

    public class IntentSender : Java.Lang.Object
    {
        internal IntentSender(PendingIntent pending) { Pending = pending; }
        internal PendingIntent Pending { get; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Actions.Add(action); }
        public List<string> Actions { get; } = new();
        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr handle, Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
        public bool DirectBootAware { get; set; }
    }

    /// <summary>Delivers broadcasts: explicit ones to their receiver type, implicit ones to the receivers whose
    /// [IntentFilter] names the action (and to those registered at run time).</summary>
    public static class Receivers
    {
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Registered = new();

        public static void Register(BroadcastReceiver receiver, IntentFilter filter) { lock (Registered) Registered.Add((receiver, filter)); }
        public static void Unregister(BroadcastReceiver receiver) { lock (Registered) Registered.RemoveAll(r => r.Receiver == receiver); }

        public static void Send(Context context, Intent intent)
        {
            var targets = new List<BroadcastReceiver>();
            if (intent.Component != null)
                targets.Add((BroadcastReceiver)Activator.CreateInstance(intent.Component.Type));
            else
            {
                lock (Registered) targets.AddRange(Registered.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver));
                foreach (var t in AppTypes.Of<BroadcastReceiver>())
                    if (t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))
                        && t.GetCustomAttributes(typeof(BroadcastReceiverAttribute), false).Cast<BroadcastReceiverAttribute>().All(a => a.Enabled))
                        targets.Add((BroadcastReceiver)Activator.CreateInstance(t));
            }
            foreach (var r in targets)
                Device.Post(() => r.OnReceive(context?.ApplicationContext ?? context, intent));
        }
    }

    public interface ISharedPreferences : IDisposable
    {
        ISharedPreferencesEditor Edit();
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept as JSON in the app's data folder (shared_prefs/NAME.json).</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly ConcurrentDictionary<string, SharedPreferences> Open_ = new();
        readonly string _file;
        readonly Dictionary<string, object> _values = new();

        SharedPreferences(string name)
        {
            _file = Path.Combine(Device.Dir(Device.AppDataDir, "shared_prefs"), name + ".json");
            if (File.Exists(_file))
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_file)))
                    _values[kv.Key] = kv.Value.ValueKind switch
                    {
                        JsonValueKind.String => kv.Value.GetString(),
                        JsonValueKind.True or JsonValueKind.False => kv.Value.GetBoolean(),
                        _ => kv.Value.GetInt64(),
                    };
        }

        public static SharedPreferences Open(string name) => Open_.GetOrAdd(name, n => new SharedPreferences(n));

        public IDictionary<string, object> All { get { lock (_values) return new Dictionary<string, object>(_values); } }
        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
        /// <summary>
        /// Stored values are converted with Convert.ChangeType. For example, a stored long 5 read
        /// with GetString gives "5", where Android throws ClassCastException for a type mismatch.
        /// Integers come back from JSON as long, and PutInt stores a long.
        /// </summary>
        T Get<T>(string key, T def) { lock (_values) return _values.TryGetValue(key, out var v) ? (T)Convert.ChangeType(v, typeof(T)) : def; }
        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _p;
            readonly Dictionary<string, object> _changes = new();
            bool _clear;
            public Editor(SharedPreferences p) { _p = p; }
            ISharedPreferencesEditor Put(string k, object v) { _changes[k] = v; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, (long)value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            /// <summary>
            /// This writes the file at once, on the calling thread. Android's Apply updates memory
            /// at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
            public bool Commit()
            {
                lock (_p._values)
                {
                    if (_clear) _p._values.Clear();
                    foreach (var kv in _changes)
                        if (kv.Value == null) _p._values.Remove(kv.Key); else _p._values[kv.Key] = kv.Value;
                    File.WriteAllText(_p._file, JsonSerializer.Serialize(_p._values));
                }
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, FullSensor = 10, Locked = 14 }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64, Orientation = 128,
        ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048, Density = 4096, LayoutDirection = 8192, FontScale = 1073741824,
    }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ForegroundService { TypeNone = 0, TypeDataSync = 1, TypeMediaPlayback = 2, TypeLocation = 8 }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode { TypeNormal = 1, NightUndefined = 0, NightNo = 16, NightYes = 32, NightMask = 48 }

    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        public Configuration() { }
        public Configuration(Configuration o) { UiMode = o.UiMode; Orientation = o.Orientation; Locales = o.Locales; FontScale = o.FontScale; }

        /// <summary>
        /// The defaults come from the device's dark mode and a portrait orientation. Android's
        /// empty Configuration leaves the UI mode and orientation undefined.
        /// </summary>
        public UiMode UiMode { get; set; } = UiMode.TypeNormal | (Device.DarkMode ? UiMode.NightYes : UiMode.NightNo);
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public LocaleList Locales { get; set; } = new LocaleList(new Java.Util.Locale(Device.Language));
        public Java.Util.Locale Locale => Locales.Get(0);
        public float FontScale { get; set; } = 1f;
        public int ScreenWidthDp => (int)(Device.WidthPixels / Device.Density);
        public int ScreenHeightDp => (int)(Device.HeightPixels / Device.Density);
        public int DensityDpi => (int)(Device.Density * 160);
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Graphics.Color color) { DefaultColor = color.ToArgb(); }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList(color);
    }
}
