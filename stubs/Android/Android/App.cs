// Stands in for Android.App of Mono.Android: activities, the application, services, notifications, pending intents
// and alarms, driven by the stand-in device (Android.StandIn.AndroidHost) instead of the Android system.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    [Flags]
    public enum StopForegroundFlags { Legacy = 0, Remove = 1, Detach = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public bool AllowBackup { get; set; }
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public bool StopWithTask { get; set; } = true;
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public int Priority { get; set; }
        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }

    public class Application : ContextWrapper
    {
        static Context _context;

        public Application() { }
        protected Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The application context; a plain one when no application was started (receivers, workers in tests).</summary>
        public static Context Context
        {
            get => _context ??= new Application();
            internal set => _context = value;
        }

        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory(TrimMemory level) { }
        public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }
    }

    public class Activity : ContextThemeWrapper
    {
        public Activity() { }
        protected Activity(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new WindowManager();
        public Application Application => Application.Context as Application;
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; internal set; }
        public int ThemeResId { get; private set; }
        internal Views.View ContentView { get; private set; }
        internal string State { get; set; } = "new";

        public virtual void SetTheme(int resid) => ThemeResId = resid;
        public virtual void SetContentView(Views.View view) => ContentView = view;
        public virtual void SetContentView(int layoutResId) => ContentView = new LayoutInflater(this).Inflate(layoutResId, null);
        public T FindViewById<T>(int id) where T : Views.View => ContentView?.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => Device.Post(action);
        public virtual void Finish() { IsFinishing = true; Device.Post(() => AndroidHost.Destroy(this)); }

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityHost.Start(this, intent, requestCode);

        /// <summary>
        /// The pending intent is sent without the fill-in intent merged into it, and
        /// OnActivityResult always gets Result.Ok with the fill-in intent. On Android, the fill-in
        /// fields are merged and the result code and data come from the activity that was started.
        /// </summary>
        public void StartIntentSenderForResult(IntentSender intent, int requestCode, Intent fillInIntent, ActivityFlags flagsMask, ActivityFlags flagsValues, int extraFlags, Bundle options)
        {
            intent.Pending.Send();
            Device.Post(() => OnActivityResult(requestCode, Result.Ok, fillInIntent));
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPostResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, [Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnAttachedToWindow() { }
        public virtual void OnDetachedFromWindow() { }
        public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }
        public virtual void OnTrimMemory([Runtime.GeneratedEnum] TrimMemory level) { }
        public virtual void OnLowMemory() { }
        public virtual void OnBackPressed() => Finish();
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        protected Service(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Application Application => Application.Context as Application;
        internal int ForegroundId { get; set; }

        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnTaskRemoved(Intent rootIntent) { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory(TrimMemory level) { }

        public void StartForeground(int id, Notification notification)
        {
            ForegroundId = id;
            NotificationManager.Instance.Notify(id, notification);
        }

        /// <summary>
        /// The foreground service type is ignored in this stub. Android checks it against the types
        /// declared for the service.
        /// </summary>
        public void StartForeground(int id, Notification notification, ForegroundService foregroundServiceType) => StartForeground(id, notification);

        public void StopForeground(StopForegroundFlags flags)
        {
            if (flags.HasFlag(StopForegroundFlags.Remove) && ForegroundId != 0) NotificationManager.Instance.Cancel(ForegroundId);
            ForegroundId = 0;
        }

        public void StopForeground(bool removeNotification) => StopForeground(removeNotification ? StopForegroundFlags.Remove : StopForegroundFlags.Detach);
        public void StopSelf() => ServiceHost.Stop(this);
        /// <summary>
        /// The start id is ignored, so the service always stops. Android stops it only when startId
        /// is the id of the latest start.
        /// </summary>
        public void StopSelf(int startId) => ServiceHost.Stop(this);
    }

    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    [Flags]
    public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }

    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public int SmallIcon { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public PendingIntent ContentIntent { get; set; }
        public Widget.RemoteViews ContentView { get; set; }
        public Widget.RemoteViews BigContentView { get; set; }
        public bool Ongoing { get; internal set; }
        public bool OnlyAlertOnce { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public int Defaults { get; set; }
        public int Priority { get; set; }
        public (int Max, int Progress, bool Indeterminate)? Progress { get; internal set; }

        public override string ToString()
        {
            var text = ContentTitle ?? "";
            if (!string.IsNullOrEmpty(ContentText)) text += ": " + ContentText;
            var view = BigContentView ?? ContentView;
            if (view != null) text += (text.Length > 0 ? " " : "") + view;
            if (Progress is { } p) text += " [" + p.Progress + "/" + p.Max + "]";
            return text;
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) : this(id, name?.ToString(), importance) { }
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; set; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }
        /// <summary>
        /// These three setters keep nothing in this stub, unlike Android, where the channel stores
        /// vibration, badge and sound settings.
        /// </summary>
        public void EnableVibration(bool vibration) { }
        public void SetShowBadge(bool showBadge) { }
        public void SetSound(Android.Net.Uri sound, Java.Lang.Object audioAttributes) { }
    }

    /// <summary>The device's notification shade: what is posted is kept (Active) and printed.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static NotificationManager Instance { get; } = new NotificationManager();
        readonly Dictionary<int, Notification> _active = new();
        readonly Dictionary<string, NotificationChannel> _channels = new();

        public static NotificationManager Default => Instance;

        public IReadOnlyDictionary<int, Notification> Active { get { lock (_active) return new Dictionary<int, Notification>(_active); } }
        public IReadOnlyCollection<NotificationChannel> Channels { get { lock (_channels) return _channels.Values.ToList(); } }

        public void Notify(int id, Notification notification)
        {
            bool update;
            lock (_active) { update = _active.ContainsKey(id); _active[id] = notification; }
            if (!update || !notification.OnlyAlertOnce || Device.Verbose) Device.Print("notification #" + id + (update ? " (update) " : " ") + notification);
        }

        /// <summary>
        /// The tag is ignored in this stub, so the same id with different tags replaces one
        /// notification. On Android, the tag and id together identify a notification.
        /// </summary>
        public void Notify(string tag, int id, Notification notification) => Notify(id, notification);

        public void Cancel(int id)
        {
            lock (_active) if (_active.Remove(id)) Device.Print("notification #" + id + " removed");
        }

        public void CancelAll()
        {
            lock (_active) _active.Clear();
        }

        public void CreateNotificationChannel(NotificationChannel channel) { lock (_channels) _channels[channel.Id] = channel; }
        public NotificationChannel GetNotificationChannel(string channelId) { lock (_channels) return _channels.TryGetValue(channelId, out var c) ? c : null; }
        public void DeleteNotificationChannel(string channelId) { lock (_channels) _channels.Remove(channelId); }
        public bool AreNotificationsEnabled() => Device.Granted(Manifest.Permission.PostNotifications);

        /// <summary>The user taps notification #id: its content intent is sent (and it goes if it auto-cancels).</summary>
        public bool Tap(int id)
        {
            Notification n;
            lock (_active) _active.TryGetValue(id, out n);
            if (n?.ContentIntent == null) return false;
            if (n.AutoCancel) Cancel(id);
            n.ContentIntent.Send();
            return true;
        }

        /// <summary>The user presses a button (view id) of notification #id's custom view.</summary>
        public bool Press(int id, int viewId)
        {
            Notification n;
            lock (_active) _active.TryGetValue(id, out n);
            var pending = (n?.BigContentView ?? n?.ContentView)?.ClickIntentOf(viewId) ?? n?.ContentView?.ClickIntentOf(viewId);
            if (pending == null) return false;
            pending.Send();
            return true;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000,
        Immutable = 0x04000000, Mutable = 0x02000000,
    }

    /// <summary>A pending intent of the app; Send() delivers it to its activity, receiver or service.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Broadcast, Service }
        static readonly List<PendingIntent> Live = new();
        readonly Kind _kind;
        readonly Context _context;

        PendingIntent(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            _kind = kind; _context = context; RequestCode = requestCode; Intent = intent; Flags = flags;
        }

        public int RequestCode { get; }
        public Intent Intent { get; private set; }
        public PendingIntentFlags Flags { get; }
        public bool IsCanceled { get; private set; }
        public IntentSender IntentSender => new IntentSender(this);
        public string CreatorPackage => Device.PackageName;

        /// <summary>
        /// Only the kind, request code, action and component type are compared. Android's intent
        /// matching also compares data, type and categories, so intents differing only there share
        /// one PendingIntent in this stub.
        /// </summary>
        bool SameAs(Kind kind, int requestCode, Intent intent) =>
            _kind == kind && RequestCode == requestCode && Intent.Action == intent.Action && Intent.Component?.Type == intent.Component?.Type;

        static PendingIntent Get(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Live)
            {
                var existing = Live.FirstOrDefault(p => p.SameAs(kind, requestCode, intent));
                if (existing != null && flags.HasFlag(PendingIntentFlags.CancelCurrent)) { existing.Cancel(); existing = null; }
                if (existing != null)
                {
                    // The whole stored intent is replaced, including its data and categories. On
                    // Android, UpdateCurrent replaces only the extras.
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) existing.Intent = new Intent(intent);
                    return existing;
                }
                if (flags.HasFlag(PendingIntentFlags.NoCreate)) return null;
                var p = new PendingIntent(kind, context, requestCode, new Intent(intent), flags);
                Live.Add(p);
                return p;
            }
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, context, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, context, requestCode, intent, flags);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Service, context, requestCode, intent, flags);
        public static PendingIntent GetForegroundService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Service, context, requestCode, intent, flags);

        public void Cancel()
        {
            IsCanceled = true;
            lock (Live) Live.Remove(this);
        }

        public void Send()
        {
            if (IsCanceled) throw new CanceledException();
            var intent = new Intent(Intent);
            if (Flags.HasFlag(PendingIntentFlags.OneShot)) Cancel();
            switch (_kind)
            {
                case Kind.Activity: ActivityHost.Start(_context, intent); break;
                case Kind.Broadcast: Receivers.Send(_context, intent); break;
                default: ServiceHost.Start(_context, intent); break;
            }
        }

        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => base.GetHashCode();

        public class CanceledException : Java.Lang.Exception { }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    /// <summary>Records the alarms; AndroidHost.RunDueAlarms fires the ones whose time has come (or all of them).</summary>
    public class AlarmManager : Java.Lang.Object
    {
        internal static AlarmManager Instance { get; } = new AlarmManager();
        readonly List<(AlarmType Type, long At, PendingIntent Operation)> _alarms = new();

        public IReadOnlyList<(AlarmType Type, long At, PendingIntent Operation)> Scheduled { get { lock (_alarms) return _alarms.ToList(); } }

        /// <summary>
        /// Exact and inexact alarms are stored alike, and the three methods below forward here.
        /// Android may defer or batch inexact alarms and restricts the while-idle ones.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (_alarms)
            {
                _alarms.RemoveAll(a => a.Operation == operation);
                _alarms.Add((type, triggerAtMillis, operation));
            }
            Device.Print("alarm set " + type + " at " + triggerAtMillis + " -> " + operation.Intent);
        }

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void Cancel(PendingIntent operation) { lock (_alarms) _alarms.RemoveAll(a => a.Operation == operation); }
        public bool CanScheduleExactAlarms() => Device.Granted(Manifest.Permission.ScheduleExactAlarm);

        /// <summary>Fires (and removes) the alarms due at the current time, or all when <paramref name="all"/>; returns how many.</summary>
        public int RunDue(bool all = false)
        {
            List<(AlarmType Type, long At, PendingIntent Operation)> due;
            lock (_alarms)
            {
                var rtc = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                due = _alarms.Where(a => all || a.At <= (a.Type is AlarmType.Rtc or AlarmType.RtcWakeup ? rtc : SystemClock.ElapsedRealtime())).ToList();
                _alarms.RemoveAll(due.Contains);
            }
            foreach (var a in due) if (!a.Operation.IsCanceled) a.Operation.Send();
            return due.Count;
        }
    }
}

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        protected ContextThemeWrapper(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
