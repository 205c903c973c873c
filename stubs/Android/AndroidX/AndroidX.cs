// Stands in for AndroidX (Core, AppCompat, Work, MediaRouter) of the Xamarin.AndroidX bindings, on the stand-in device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.StandIn;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
        public static Permission CheckSelfPermission(Context context, string permission) => Device.Granted(permission) ? Permission.Granted : Permission.Denied;
        public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>The permission dialog: answered (granted unless Device.DeniedPermissions says no) later on the main thread.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => AndroidHost.RequestPermissions(activity, permissions, requestCode);
        /// <summary>
        /// This stub always returns false, whereas Android returns true after the user has denied
        /// the permission once without choosing not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public bool AreNotificationsEnabled() => NotificationManager.Default.AreNotificationsEnabled();
        public void Notify(int id, Notification notification) => NotificationManager.Default.Notify(id, notification);
        public void Cancel(int id) => NotificationManager.Default.Cancel(id);
        public void CancelAll() => NotificationManager.Default.CancelAll();
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityDefault = 0, PriorityLow = -1, PriorityHigh = 1;

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new();

            public Builder(Context context, string channelId) { _n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { _n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _n.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { _n.Ongoing = ongoing; return this; }
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) { _n.OnlyAlertOnce = onlyAlertOnce; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetDefaults(int defaults) { _n.Defaults = defaults; return this; }
            public Builder SetPriority(int priority) { _n.Priority = priority; return this; }
            public Builder SetProgress(int max, int progress, bool indeterminate) { _n.Progress = (max, progress, indeterminate); return this; }
            public Builder SetCustomContentView(Android.Widget.RemoteViews contentView) { _n.ContentView = contentView; return this; }
            public Builder SetCustomBigContentView(Android.Widget.RemoteViews contentView) { _n.BigContentView = contentView; return this; }
            /// <summary>
            /// The style is ignored and nothing of it reaches the built Notification, whereas
            /// NotificationCompat applies the style to the notification it builds.
            /// </summary>
            public Builder SetStyle(Java.Lang.Object style) => this;

            public Notification Build() => new Notification
            {
                ChannelId = _n.ChannelId, ContentTitle = _n.ContentTitle, ContentText = _n.ContentText, SmallIcon = _n.SmallIcon,
                ContentIntent = _n.ContentIntent, Ongoing = _n.Ongoing, OnlyAlertOnce = _n.OnlyAlertOnce, AutoCancel = _n.AutoCancel,
                Defaults = _n.Defaults, Priority = _n.Priority, Progress = _n.Progress, ContentView = _n.ContentView, BigContentView = _n.BigContentView,
            };
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatTextView : Android.Widget.TextView
    {
        public AppCompatTextView(Context context) : base(context) { }
        public AppCompatTextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context) { }
    }

    public class AppCompatEditText : Android.Widget.EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
    }

    public class SwitchCompat : Android.Widget.CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
        public SwitchCompat(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public int ThumbTextPadding { get; set; }
        public int SwitchMinWidth { get; set; }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
        public int ThumbResource { get; private set; }
        public int TrackResource { get; private set; }
        public void SetThumbResource(int resId) => ThumbResource = resId;
        public void SetTrackResource(int resId) => TrackResource = resId;
    }
}

namespace AndroidX.Work
{
    public enum NetworkType { NotRequired = 0, Connected = 1, Unmetered = 2, NotRoaming = 3, Metered = 4 }

    public enum ExistingPeriodicWorkPolicy { Replace = 0, Keep = 1, Update = 2, CancelAndReenqueue = 3 }

    public enum ExistingWorkPolicy { Replace = 0, Keep = 1, Append = 2, AppendOrReplace = 3 }

    public class Constraints : Java.Lang.Object
    {
        public NetworkType RequiredNetworkType { get; private set; }
        public bool RequiresCharging { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Constraints _c = new();
            public Builder SetRequiredNetworkType(NetworkType networkType) { _c.RequiredNetworkType = networkType; return this; }
            public Builder SetRequiresCharging(bool requiresCharging) { _c.RequiresCharging = requiresCharging; return this; }
            /// <summary>
            /// This returns the builder's single Constraints object, so a setter called after Build
            /// also changes constraints already handed out; AndroidX builds a new Constraints on
            /// each call.
            /// </summary>
            public Constraints Build() => _c;
        }
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Type WorkerType { get; internal set; }
        public Constraints Constraints { get; internal set; }
        public HashSet<string> Tags { get; } = new();
    }

    public class OneTimeWorkRequest : WorkRequest
    {
        public static OneTimeWorkRequest From(Type workerClass) => new OneTimeWorkRequest { WorkerType = workerClass };

        public class Builder : Java.Lang.Object
        {
            readonly OneTimeWorkRequest _r = new();
            public Builder(Type workerClass) { _r.WorkerType = workerClass; }
            public Builder SetConstraints(Constraints constraints) { _r.Constraints = constraints; return this; }
            public Builder AddTag(string tag) { _r.Tags.Add(tag); return this; }
            /// <summary>
            /// Each Build returns the same request with the same Id, so a second Build, or an
            /// AddTag after it, changes the first request; WorkManager's builder gives a new
            /// request with a new id on each build.
            /// </summary>
            public OneTimeWorkRequest Build() => _r;
        }
    }

    public class PeriodicWorkRequest : WorkRequest
    {
        public TimeSpan RepeatInterval { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly PeriodicWorkRequest _r = new();
            public Builder(Type workerClass, TimeSpan repeatInterval) { _r.WorkerType = workerClass; _r.RepeatInterval = repeatInterval < TimeSpan.FromMinutes(15) ? TimeSpan.FromMinutes(15) : repeatInterval; }
            public Builder SetConstraints(Constraints constraints) { _r.Constraints = constraints; return this; }
            public Builder AddTag(string tag) { _r.Tags.Add(tag); return this; }
            public PeriodicWorkRequest Build() => _r;
        }
    }

    public class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(WorkRequest request, int runAttemptCount) { Id = request.Id; Tags = request.Tags; RunAttemptCount = runAttemptCount; }
        public Guid Id { get; }
        public ICollection<string> Tags { get; }
        public int RunAttemptCount { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams) { ApplicationContext = appContext; Parameters = workerParams; }
        public Context ApplicationContext { get; }
        internal WorkerParameters Parameters { get; }
        public Guid Id => Parameters.Id;
        public bool IsStopped { get; internal set; }
        public virtual void OnStopped() { }

        public abstract class Result : Java.Lang.Object
        {
            public static Result InvokeSuccess() => new Outcome("success");
            public static Result InvokeFailure() => new Outcome("failure");
            public static Result InvokeRetry() => new Outcome("retry");
            public override string ToString() => ((Outcome)this).Name;
            sealed class Outcome : Result { public Outcome(string name) { Name = name; } public string Name { get; } }
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams) { }
        public abstract Result DoWork();
    }

    /// <summary>Keeps the enqueued work; RunAll runs each request's worker now (the device decides nothing by itself).</summary>
    public class WorkManager : Java.Lang.Object
    {
        static readonly WorkManager Instance = new();
        readonly List<(string UniqueName, WorkRequest Request)> _queue = new();
        readonly Dictionary<Guid, int> _attempts = new();

        public static WorkManager GetInstance(Context context) => Instance;

        public IReadOnlyList<WorkRequest> Enqueued { get { lock (_queue) return _queue.Select(q => q.Request).ToList(); } }

        /// <summary>
        /// Enqueuing only records the request and prints it; nothing runs until RunAll is called,
        /// unlike WorkManager, which schedules the work itself.
        /// </summary>
        public void Enqueue(WorkRequest request) { lock (_queue) _queue.Add((null, request)); Device.Print("work enqueued: " + request.WorkerType.Name); }

        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy policy, PeriodicWorkRequest request)
        {
            lock (_queue)
            {
                // Any policy other than Keep removes the old entry and adds the new request, so
                // Update here acts like CancelAndReenqueue and restarts the schedule.
                if (policy == ExistingPeriodicWorkPolicy.Keep && _queue.Any(q => q.UniqueName == uniqueWorkName)) return;
                _queue.RemoveAll(q => q.UniqueName == uniqueWorkName);
                _queue.Add((uniqueWorkName, request));
            }
            Device.Print("periodic work enqueued: " + uniqueWorkName + " every " + request.RepeatInterval + " (" + request.WorkerType.Name + ")");
        }

        public void CancelAllWorkByTag(string tag) { lock (_queue) _queue.RemoveAll(q => q.Request.Tags.Contains(tag)); }
        public void CancelUniqueWork(string uniqueWorkName) { lock (_queue) _queue.RemoveAll(q => q.UniqueName == uniqueWorkName); }
        public void CancelAllWork() { lock (_queue) _queue.Clear(); }

        /// <summary>Runs every enqueued request once on a worker thread (periodic ones stay enqueued); returns the results.</summary>
        public List<ListenableWorker.Result> RunAll()
        {
            List<WorkRequest> requests;
            lock (_queue) requests = _queue.Select(q => q.Request).ToList();
            var results = new List<ListenableWorker.Result>();
            foreach (var r in requests)
            {
                int attempt;
                lock (_attempts) attempt = _attempts[r.Id] = _attempts.TryGetValue(r.Id, out var a) ? a + 1 : 0;
                var worker = (Worker)Activator.CreateInstance(r.WorkerType, Application.Context, new WorkerParameters(r, attempt));
                var result = System.Threading.Tasks.Task.Run(worker.DoWork).GetAwaiter().GetResult();
                Device.Print("work " + r.WorkerType.Name + ": " + result);
                // A one-time request that returns retry stays queued and runs again at the next
                // RunAll, with no backoff delay of the kind WorkManager applies between attempts.
                if (r is OneTimeWorkRequest && result.ToString() != "retry") lock (_queue) _queue.RemoveAll(q => q.Request == r);
                results.Add(result);
            }
            return results;
        }
    }
}

namespace AndroidX.MediaRouter.Media
{
    /// <summary>The device's media routes: the phone itself (the default route) and the cast devices on its network, one name a
    /// line in $LORVEVO_DEVICE_DIR/cast_devices.txt (none without the file); the file is read again at each look-up.</summary>
    public class MediaRouter : Java.Lang.Object
    {
        static readonly MediaRouter Instance = new();
        readonly Dictionary<string, RouteInfo> _routes = new();
        readonly RouteInfo _default;
        RouteInfo _selected;

        MediaRouter() { _default = new RouteInfo(this, "DEFAULT_ROUTE", "Phone", true); _selected = _default; }

        public static MediaRouter GetInstance(Context context) => Instance;

        public IList<RouteInfo> Routes
        {
            get
            {
                var file = System.IO.Path.Combine(Device.Root, "cast_devices.txt");
                var names = System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToList() : new List<string>();
                lock (_routes)
                {
                    foreach (var name in names.Where(n => !_routes.ContainsKey(n))) _routes[name] = new RouteInfo(this, "cast:" + name, name, false);
                    if (!_selected.IsDefault && !names.Contains(_selected.Name)) Select(_default);
                    return new[] { _default }.Concat(names.Select(n => _routes[n])).ToList();
                }
            }
        }

        public RouteInfo DefaultRoute => _default;
        public RouteInfo SelectedRoute { get { _ = Routes; return _selected; } }

        public void SelectRoute(RouteInfo route) { if (Routes.Contains(route)) Select(route); }

        public void Unselect(int reason) => Select(_default);

        void Select(RouteInfo route)
        {
            if (route == _selected) return;
            _selected = route;
            Device.Print("media route: " + route.Name);
        }

        public class RouteInfo : Java.Lang.Object
        {
            readonly MediaRouter _router;
            internal RouteInfo(MediaRouter router, string id, string name, bool isDefault) { _router = router; Id = id; Name = name; IsDefault = isDefault; }
            public string Id { get; }
            public string Name { get; }
            public bool IsDefault { get; }
            public bool IsSelected => _router.SelectedRoute == this;
            public void Select() => _router.SelectRoute(this);
        }
    }
}
