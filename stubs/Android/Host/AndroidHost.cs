// The launcher's side of the stand-in device: starts the application and activities through their lifecycles,
// runs services, delivers permission answers, broadcasts, alarms and scheduled work, as Android would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.StandIn
{
    internal static class AppTypes
    {
        public static IEnumerable<Type> Of<T>() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(AppTypes).Assembly.GetName().Name))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);

        public static Type Find(string fullName) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .Select(a => a.GetType(fullName, false, true)).FirstOrDefault(t => t != null);
    }

    internal static class ActivityHost
    {
        internal static readonly List<Activity> Running = new();

        public static void Start(Context from, Intent intent, int requestCode = -1)
        {
            var type = intent.Component?.Type;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                // An intent whose component is no activity type here is only printed, and a
                // request for a result gets Canceled; Android throws ActivityNotFoundException
                // when nothing resolves an intent.
                Device.Print("activity started: " + intent);
                if (requestCode >= 0 && from is Activity caller) Device.Post(() => caller.OnActivityResult(requestCode, Result.Canceled, null));
                return;
            }
            Activity existing;
            lock (Running) existing = Running.LastOrDefault(a => a.GetType() == type);
            var single = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode is LaunchMode.SingleTask or LaunchMode.SingleInstance or LaunchMode.SingleTop;
            // The newest instance of the type gets the intent whether or not it is on top, and
            // nothing above it is finished; on Android a singleTop activity is reused only when it
            // is on top, and ClearTop with a standard launch mode finishes and recreates the
            // instance.
            if (existing != null && (single || intent.Flags.HasFlag(ActivityFlags.SingleTop) || intent.Flags.HasFlag(ActivityFlags.ClearTop)))
                Device.Post(() => AndroidHost.NewIntent(existing, intent));
            else
                Device.Post(() => AndroidHost.Start((Activity)Activator.CreateInstance(type), intent));
        }
    }

    internal static class ServiceHost
    {
        static readonly Dictionary<Type, Service> Running = new();
        static int _startId;

        public static ComponentName Start(Context from, Intent intent)
        {
            var type = intent.Component?.Type ?? throw new ArgumentException("Service Intent must be explicit: " + intent);
            Service service;
            bool created = false;
            lock (Running)
            {
                if (!Running.TryGetValue(type, out service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    Running[type] = service;
                    created = true;
                }
            }
            var id = System.Threading.Interlocked.Increment(ref _startId);
            Device.Post(() =>
            {
                if (created) { Device.Print("service created: " + type.Name); service.OnCreate(); }
                service.OnStartCommand(intent, 0, id);
            });
            return intent.Component;
        }

        public static bool Stop(Intent intent)
        {
            Service service;
            lock (Running) Running.TryGetValue(intent.Component?.Type ?? typeof(void), out service);
            return service != null && Stop(service);
        }

        public static bool Stop(Service service)
        {
            lock (Running)
                if (!Running.TryGetValue(service.GetType(), out var s) || s != service || !Running.Remove(service.GetType())) return false;
            Device.Post(() => { service.OnDestroy(); Device.Print("service destroyed: " + service.GetType().Name); });
            return true;
        }

        public static Service[] All { get { lock (Running) return Running.Values.ToArray(); } }
    }

    /// <summary>What the launcher (and a test) does to the device: Android's side of the app's lifecycle.</summary>
    public static class AndroidHost
    {
        /// <summary>Process start: the application object is created, becomes Application.Context, and its OnCreate runs.</summary>
        public static T StartApplication<T>(T application = null) where T : Application
        {
            application ??= (T)Activator.CreateInstance(typeof(T), IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer);
            // the runtime's part: the process culture is the device's language (the invariant culture counts as English)
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            if (!string.Equals(culture.Name.Length == 0 ? "en" : culture.TwoLetterISOLanguageName, Device.Language, StringComparison.OrdinalIgnoreCase))
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture =
                    System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo(Device.Language);
            Application.Context = application;
            application.OnCreate();
            return application;
        }

        /// <summary>Launches an activity (MAIN/LAUNCHER when no intent): OnCreate, OnStart, OnResume, OnAttachedToWindow.</summary>
        public static T Start<T>(T activity, Intent intent = null) where T : Activity
        {
            activity.Intent = intent ?? new Intent("android.intent.action.MAIN").AddCategory("android.intent.category.LAUNCHER");
            lock (ActivityHost.Running) ActivityHost.Running.Add(activity);
            activity.OnCreate(null);
            activity.State = "created";
            activity.OnStart();
            Resume(activity);
            activity.OnAttachedToWindow();
            return activity;
        }

        public static T Launch<T>() where T : Activity, new() => Start(new T());

        public static void Resume(Activity activity)
        {
            activity.OnResume();
            activity.OnPostResume();
            activity.State = "resumed";
        }

        public static void Pause(Activity activity)
        {
            activity.OnPause();
            activity.State = "paused";
        }

        /// <summary>The app goes to the background (home button): OnPause, OnStop.</summary>
        public static void Background(Activity activity)
        {
            if (activity.State == "resumed") Pause(activity);
            // No OnSaveInstanceState call comes with the stop here, unlike Android, which saves
            // the instance state of an activity it stops.
            activity.OnStop();
            activity.State = "stopped";
        }

        /// <summary>The app comes back: OnRestart, OnStart, OnResume.</summary>
        public static void Foreground(Activity activity)
        {
            activity.OnRestart();
            activity.OnStart();
            Resume(activity);
        }

        public static void Destroy(Activity activity)
        {
            if (activity.IsDestroyed) return;
            if (activity.State == "resumed") Pause(activity);
            if (activity.State != "stopped") activity.OnStop();
            activity.OnDestroy();
            activity.IsDestroyed = true;
            activity.State = "destroyed";
            lock (ActivityHost.Running) ActivityHost.Running.Remove(activity);
        }

        /// <summary>The user swipes the app away from the recent apps: the activity is destroyed, running services get OnTaskRemoved.</summary>
        public static void RemoveTask(Activity activity)
        {
            Destroy(activity);
            foreach (var service in ServiceHost.All) Device.Post(() => service.OnTaskRemoved(activity.Intent));
        }

        public static void NewIntent(Activity activity, Intent intent)
        {
            activity.Intent = intent;
            activity.OnNewIntent(intent);
        }

        public static void TrimMemory(Activity activity, TrimMemory level) => activity.OnTrimMemory(level);

        public static void ChangeConfiguration(Activity activity, bool? darkMode = null, string language = null)
        {
            // the new configuration is the one the app's resources report from now on
            var configuration = activity.Resources.Configuration;
            if (darkMode != null)
            {
                Device.DarkMode = darkMode.Value;
                configuration.UiMode = Content.Res.UiMode.TypeNormal | (darkMode.Value ? Content.Res.UiMode.NightYes : Content.Res.UiMode.NightNo);
            }
            if (language != null)
            {
                Device.Language = language;
                configuration.Locales = new OS.LocaleList(new Java.Util.Locale(language));
            }
            // Every change reaches OnConfigurationChanged on the same instance; Android does so
            // only for changes the activity declares in configChanges and otherwise recreates the
            // activity.
            activity.OnConfigurationChanged(new Content.Res.Configuration(configuration));
        }

        public static Activity[] RunningActivities { get { lock (ActivityHost.Running) return ActivityHost.Running.ToArray(); } }
        public static Service[] RunningServices => ServiceHost.All;

        /// <summary>Answers a runtime permission request, later on the main thread, as the system dialog does.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var grants = permissions.Select(p => Device.Granted(p) ? Permission.Granted : Permission.Denied).ToArray();
            Device.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, grants));
        }

        /// <summary>A system broadcast, e.g. "android.intent.action.TIME_SET", to the receivers that filter it.</summary>
        public static void Broadcast(string action) => Receivers.Send(Application.Context, new Intent(action));

        public static App.NotificationManager Notifications => App.NotificationManager.Instance;
        public static App.AlarmManager Alarms => App.AlarmManager.Instance;
        public static AndroidX.Work.WorkManager Work => AndroidX.Work.WorkManager.GetInstance(Application.Context);
    }
}
