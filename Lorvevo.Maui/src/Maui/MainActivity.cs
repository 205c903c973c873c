/*
 * Hosts the MAUI app as its Android launcher activity and wires platform services into it.
 * OnCreate records the instance in Current, initialises Firebase, sets bar colours and culture
 * from the system, configures FFImageLoading and clears its caches, hooks bitmap disposal into
 * ThumbsCache, and starts the periodic WorkManager job, AppKillService and the periodic sync
 * check. WeakReferenceMessenger messages drive status bar colour, orientation lock, the
 * foreground-sync alarm and the sync services. The sync and background-sync handlers are
 * registered in OnResume and removed in OnPause, so they only act while the activity is resumed.
 * Configuration changes re-apply language and theme, and a language change restarts the activity.
 */
using static Google.Android.Material.Snackbar.Snackbar;
using System.Globalization;
using Firebase;
using AndroidX.Core.Content;
using Microsoft.Extensions.DependencyInjection;
using Lorvevo.Maui.Droid.Services;
using System;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Maui.Messages;
using static Android.Provider.Settings;
using Android.Provider;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using FFImageLoading;
using FFImageLoading.Config;
using AndroidX.Work;
using System.Net.Http;
using Microsoft.Maui.Platform;
using Microsoft.Maui.LifecycleEvents;
using CommunityToolkit.Maui.Interfaces;
using Xamarin.Android.Net;
using Lorvevo.Services;
using Lorvevo.Maui.Droid;
using Android.Runtime;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Graphics;

namespace Lorvevo.Maui
{
    /// <summary>
    /// SingleTask delivers relaunches to the existing instance through OnNewIntent; the listed
    /// configuration changes reach OnConfigurationChanged instead of recreating the activity.
    /// </summary>
    [Activity(Label = "Lorvevo", Icon = "@mipmap/appicon", RoundIcon = "@mipmap/appicon_round", LaunchMode = LaunchMode.SingleTask, 
        Theme = "@style/Theme.App.Starting", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, MainLauncher = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.Locale | ConfigChanges.UiMode | ConfigChanges.LayoutDirection)]
    public class MainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// Intent of the last started SyncTask_droid, kept so StopSync and OnDestroy can stop that
        /// service.
        /// </summary>
        private Intent _syncIntent;
        /// <summary>
        /// Intent of the last started SyncFoldersTask_droid, kept so StopSyncFolders and OnDestroy
        /// can stop it.
        /// </summary>
        private Intent _syncFoldersIntent;
        /// <summary>
        /// Set when a message asks for a dark status bar, so a later theme change in light mode
        /// keeps the bar black.
        /// </summary>
        private bool _statusBarMustBeDark = false;
        private AlarmScheduler _alarmScheduler;

        public const int ALARM_PERMISSIONS_REQUEST_CODE = 999555;

        /// <summary>
        /// Last activity to run OnCreate; AndroidUtils reads its WindowManager for screen sizes, so
        /// those calls depend on OnCreate having run.
        /// </summary>
        public static Activity Current
        {
            get;
            private set;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Assigned first so that code reached during the rest of setup can already use the
            // activity.
            Current = this;
            // Replaces the starting theme from the attribute with the main theme; it must come
            // before base.OnCreate builds the views.
            this.SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);
            
            _alarmScheduler = new AlarmScheduler();

            FirebaseApp.InitializeApp(this);

            // SetNavigationBarColor exists only from Lollipop on.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                this.Window.SetNavigationBarColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.color_footer_background)));
            }

            if (OperatingSystem.IsAndroidVersionAtLeast(24, 0, 0, 0))
            {
                // currentLanguage is static, so it survives recreation: on the first OnCreate it
                // is null and only recorded, and on a later OnCreate with a different system
                // language the culture is switched as well.
                string language = Resources.Configuration.Locales.Get(0).Language;
                if (currentLanguage != null && !currentLanguage.Equals(language))
                {
                    SetNewLanguage(language);
                }
                currentLanguage = language;
            }

            //UserAppTheme n'est pas initialisé au démarrage de l'appli
            if (AndroidUtils.IsDarkMode(this))
            {
                SetDarkStatusBar();
                // The window background is made black in dark mode as well as the status bar.
                this.Window.DecorView.SetBackgroundColor(Android.Graphics.Color.Black);
            }
            else
            {
                SetLightStatusBar();
            }

            // notifications
            this.CreateNotificationFromIntent(this.Intent);

            // White asks for a bar that follows the system mode; any other value forces black and
            // records that in _statusBarMustBeDark for OnConfigurationChanged.
            WeakReferenceMessenger.Default.Register<SetStatusColorMessage>(this, (r, m) =>
            {
                if (m.Value == SetStatusColorMessage.StatusColor.White)
                {
                    if (AndroidUtils.IsDarkMode(this))
                    {
                        SetDarkStatusBar();
                    }
                    else
                    {
                        SetLightStatusBar();
                    }
                    _statusBarMustBeDark = false;
                }
                else
                {
                    SetDarkStatusBar();
                    _statusBarMustBeDark = true;
                }
            });
			
			WeakReferenceMessenger.Default.Register<LockOrientationMessage>(this, (r, m) =>
            {
                // true locks portrait; false hands the orientation back to the system.
                this.RequestedOrientation = m.Value ? Android.Content.PM.ScreenOrientation.Portrait : Android.Content.PM.ScreenOrientation.Unspecified;
            });
            // Portrait by default, matching the ScreenOrientation in the attribute.
            this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            // Long HTTP timeouts and a 360-day disk cache that ignores HTTP cache headers;
            // callbacks may run off the UI thread, so callback code must marshal to it before
            // touching views.
            var configuration = new FFImageLoading.Config.Configuration
            {
                HttpHeadersTimeout = 300,
                HttpReadTimeout = 300,
                ClearMemoryCacheOnOutOfMemory = true,
                DiskCacheDuration = TimeSpan.FromDays(360),
                TryToReadDiskCacheDurationFromHttpHeaders = false,
                ExecuteCallbacksOnUIThread = false,
                HttpClient = new HttpClient(new AndroidMessageHandler
                {
                    ConnectTimeout = TimeSpan.FromMinutes(5),
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
                })
            };

            // The service is fetched through FFImageLoading's own helper, not App.Services.
            var imageService = FFImageLoading.Helpers.ServiceHelper.GetService<IImageService>();
            imageService.Initialize(configuration);
            // Memory cache invalidated and disk cache cleared on every OnCreate, so no cached
            // image carries over into a new activity instance.
            imageService.InvalidateMemoryCache();
            if (imageService.DiskCache != null)
            {
                // ClearAsync is started without being awaited.
                imageService.DiskCache.ClearAsync();
            }
            // ThumbsCache frees images through these delegates: Android bitmaps are recycled
            // instead of disposed, and their recycled state counts as disposed.
            Lorvevo.Services.ThumbsCache.CustomDisposer = new Lorvevo.Services.ThumbsCache.CustomImageDispose(DisposeImage);
            Lorvevo.Services.ThumbsCache.CustomIsDisposed = new Lorvevo.Services.ThumbsCache.CustomImageIsDisposed(IsImageDisposed);
            
			// StartBackgroundWorker cancels and re-enqueues the periodic job, so each OnCreate
			// restarts its schedule.
			this.StartBackgroundWorker();
            StartService(new Intent(this, typeof(AppKillService)));
            // Started without awaiting; the returned task is discarded.
            _ = App.SyncService.StartPeriodicCheckToSync();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // Only results for PermissionsManager's request code are passed to it; base still
                // receives every request code on API 23 and above.
                if (requestCode == PermissionsManager.REQUEST_CODE)
                {
                    Lorvevo.Maui.Droid.Services.PermissionsManager.SetPermissionResult(grantResults);
                }

                if (OperatingSystem.IsAndroidVersionAtLeast((int)Android.OS.BuildVersionCodes.M))
                    base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("MainActivity->OnRequestPermissionResult", ex);
            }
        }

        /// <summary>
        /// Stores the system bar insets, converted from px to dp, in UtilsMobile.SafeAreaInsets,
        /// using the insets API of the running Android version. Example: at density 2.75 a 66 px
        /// bottom inset becomes 24 dp.
        /// </summary>
        private void SetSafeArea()
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(30, 0, 0, 0))
            {
                if (this.Window?.DecorView?.RootWindowInsets != null)
                {
                    // API 30+: insets of all system bars from the WindowInsets.Type API.
                    Android.Graphics.Insets bInsets = this.Window.DecorView.RootWindowInsets.GetInsets(Android.Views.WindowInsets.Type.SystemBars());
                    var bLeft = AndroidUtils.ConvertPxToDp(ApplicationContext, bInsets.Left);
                    var bTop = AndroidUtils.ConvertPxToDp(ApplicationContext, bInsets.Top);
                    var bRight = AndroidUtils.ConvertPxToDp(ApplicationContext, bInsets.Right);
                    var bBottom = AndroidUtils.ConvertPxToDp(ApplicationContext, bInsets.Bottom);
                    UtilsMobile.SafeAreaInsets = new Thickness(bLeft, bTop, bRight, bBottom);
                    return;
                }
            }
            else if (OperatingSystem.IsAndroidVersionAtLeast(23, 0, 0, 0))
            {
                // If the root insets are not available, nothing is stored and the previous
                // SafeAreaInsets value stays, on this branch as on the API 30 one.
                if (this.Window?.DecorView?.RootWindowInsets != null)
                {
#pragma warning disable CA1422
                    // API 23 to 29: the stable insets, reported in px.
                    double left = this.Window.DecorView.RootWindowInsets.StableInsetLeft;
                    double top = this.Window.DecorView.RootWindowInsets.StableInsetTop;
                    double right = this.Window.DecorView.RootWindowInsets.StableInsetRight;
                    double bottom = this.Window.DecorView.RootWindowInsets.StableInsetBottom;
                    left = AndroidUtils.ConvertPxToDp(ApplicationContext, (float)left);
                    top = AndroidUtils.ConvertPxToDp(ApplicationContext, (float)top);
                    right = AndroidUtils.ConvertPxToDp(ApplicationContext, (float)right);
                    bottom = AndroidUtils.ConvertPxToDp(ApplicationContext, (float)bottom);
                    UtilsMobile.SafeAreaInsets = new Thickness(left, top, right, bottom);
                    return;
#pragma warning restore CA1422
                }
            }
            else
            {
                // Below API 23 only the navigation bar height from the system dimen resource is
                // used, as a bottom inset, with 0 on every other side.
                double bottom = 0;
                var resourceId = Application?.Resources?.GetIdentifier("navigation_bar_height", "dimen", "android");
                // resourceId is nullable; a null from a missing Application or Resources compares
                // false, as does 0 for an unknown resource, leaving bottom at 0.
                if (resourceId > 0)
                {
                    bottom = Application?.Resources?.GetDimensionPixelSize(resourceId.Value) ?? 0;
                    bottom = AndroidUtils.ConvertPxToDp(ApplicationContext, (float)bottom);
                }
                UtilsMobile.SafeAreaInsets = new Thickness(0, 0, 0, bottom);
                return;
            }
        }

        private void DisposeImage(IDisposable obj)
        {
            // Bitmaps are recycled to free their pixel memory; any other object is simply
            // disposed.
            if (obj is Bitmap bm)
            {
                bm.Recycle();
            }
            else
            {
                obj.Dispose();
            }
        }

        private bool IsImageDisposed(IDisposable obj)
        {
            // Non-bitmap objects are always reported as not disposed.
            if (obj is Bitmap bm)
            {
                return bm.IsRecycled;
            }
            return false;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {

            base.OnActivityResult(requestCode, resultCode, data);

            // Results for request code 6669991 go to UtilsMobile.AlarmPermissionsClosed whatever
            // resultCode is, and nothing else runs for them.
            if (requestCode == 6669991)
            {
                UtilsMobile.AlarmPermissionsClosed();
                return;
            }

            // RecoverableSecurityResolution
            if (requestCode >= 88000000 && requestCode < 89000000)
            {
                // Request codes from 88000000 to 88999999 carry a file count as their offset from
                // 88000000: for example 88000003 with Ok reports 3 deleted files, while any other
                // result reports 0.
                if (resultCode != Result.Ok)
                {
                    WeakReferenceMessenger.Default.Send(new AndroidMessage(AndroidMessage.AndroidEvent.DeletedFiles) { DeletedCount = 0 });
                }
                else
                {
                    int count = requestCode - 88000000;
                    WeakReferenceMessenger.Default.Send(new AndroidMessage(AndroidMessage.AndroidEvent.DeletedFiles) { DeletedCount = count });
                }
            }
        }

        /// <summary>
        /// Enqueues a periodic job of the BackgroundWorker type with a requested interval of 3
        /// minutes that runs only while a network is connected.
        /// </summary>
        private void StartBackgroundWorker()
        {
            this.StopBackgroundWorker();

            var constraints = new Constraints.Builder()
                            .SetRequiredNetworkType(NetworkType.Connected)
                            .Build();

            var request = new PeriodicWorkRequest.Builder(typeof(Lorvevo.Maui.Droid.Services.BackgroundWorker), TimeSpan.FromMinutes(3))
                                .SetConstraints(constraints)
                                .AddTag("SyncFoldersWorker")
                                .Build();

            // CancelAndReenqueue replaces any job with this unique name; the StopBackgroundWorker
            // call above also cancels any other work carrying the same tag.
            WorkManager.GetInstance(this).EnqueueUniquePeriodicWork("SyncFoldersWorker", ExistingPeriodicWorkPolicy.CancelAndReenqueue, request);
        }

        private void StopBackgroundWorker()
        {
            WorkManager.GetInstance(this).CancelAllWorkByTag("SyncFoldersWorker");
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Removes the handlers added in OnResume, so sync messages sent while paused go
            // unhandled; other listeners learn of the pause from ActivityPaused.
            WeakReferenceMessenger.Default.Unregister<BgSyncMessage>(this);
            WeakReferenceMessenger.Default.Unregister<SyncMessage>(this);
            WeakReferenceMessenger.Default.Send(new AndroidMessage(AndroidMessage.AndroidEvent.ActivityPaused));
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Paired with the unregister in OnPause; registering the same recipient twice for one
            // message type would make WeakReferenceMessenger throw.
            this.WireUpLongRunningTask();
        }

        /// <summary>
        /// Maps a two-letter language code to a culture the app supports; any other, such as "nl",
        /// falls back to en-US. CurrentCulture and the two resource classes are then set to that
        /// culture.
        /// </summary>
        private void SetNewLanguage(string language)
        {
            string languageIsoCode = "";
            switch (language.ToLower())
            {
                case "fr":
                    languageIsoCode = "fr-FR";
                    break;
                case "pt":
                    languageIsoCode = "pt-PT";
                    break;
                case "es":
                    languageIsoCode = "es-ES";
                    break;
                case "it":
                    languageIsoCode = "it-IT";
                    break;
                case "de":
                    languageIsoCode = "de-DE";
                    break;
                default:
                    languageIsoCode = "en-US";
                    break;
            }
            CultureInfo.CurrentCulture = new CultureInfo(languageIsoCode);
            Lorvevo.Core.Resources.CommonStrings.Culture = CultureInfo.CurrentCulture;
            Lorvevo.Core.Resources.Errors.Culture = CultureInfo.CurrentCulture;
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Safe-area insets are read here because RootWindowInsets is only available once the
            // decor view is attached to a window.
            this.SetSafeArea();
        }
        
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            try
            {
                if (OperatingSystem.IsAndroidVersionAtLeast(24, 0, 0, 0))
                {
                    // Compares against the language saved by OnCreate; on a change the culture is
                    // updated, and the activity is finished and restarted with its own intent.
                    if (!currentLanguage.Equals(newConfig.Locales.Get(0).Language))
                    {
                        //Languge has changed since the last onCreate so restart the app to update the language in C#
                        currentLanguage = newConfig.Locales.Get(0).Language;
                        SetNewLanguage(currentLanguage);
                        Finish();
                        StartActivity(Intent);
                    }

                    // The theme is only re-applied when the system mode differs from UserAppTheme.
                    // The status bar is only recoloured in portrait: dark mode, or an earlier
                    // request for a dark bar, keeps it black.
                    var newAppTheme = AndroidUtils.IsDarkMode(this) ? AppTheme.Dark : AppTheme.Light;
                    if (newAppTheme != (AppTheme)Microsoft.Maui.Controls.Application.Current.UserAppTheme)
                    {
                        Microsoft.Maui.Controls.Application.Current.UserAppTheme = newAppTheme;

                        if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
                        {
                            if (AndroidUtils.IsDarkMode(this))
                            {
                                SetDarkStatusBar();
                            }
                            else if (_statusBarMustBeDark)
                            {
                                SetDarkStatusBar();
                            }
                            else
                            {
                                SetLightStatusBar();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("MainActivity.OnConfigurationChanged", ex);
            }
        }

        /// <summary>
        /// On API levels below 23 this does nothing.
        /// </summary>
        public void SetDarkStatusBar()
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(23, 0, 0, 0))
            {
#pragma warning disable CA1422
                this.Window.SetStatusBarColor(Android.Graphics.Color.Black);
#pragma warning restore CA1422
            }
        }

        /// <summary>
        /// On API levels below 23 this does nothing.
        /// </summary>
        public void SetLightStatusBar()
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(23, 0, 0, 0))
            {
#pragma warning disable CA1422
                this.Window.SetStatusBarColor(Android.Graphics.Color.White);
#pragma warning restore CA1422
            }
        }

        /// <summary>
        /// Reached when the SingleTask activity already exists, so notifications opened from then
        /// on are handled here rather than in OnCreate.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            this.CreateNotificationFromIntent(intent);
        }

        private void CreateNotificationFromIntent(Intent intent)
        {
            // Only intents with a NOTIFICATION_TYPE extra are handled; if no INotificationManager
            // is registered, the call is skipped.
            if (intent?.Extras != null && intent.Extras.ContainsKey("NOTIFICATION_TYPE"))
            {
                int notificationType = intent.Extras.GetInt("NOTIFICATION_TYPE");
				App.Services.GetService<INotificationManager>()?.ReceiveNotification(notificationType);
            }
        }

        /// <summary>
        /// At every trim level the image memory cache is dropped and a full blocking garbage
        /// collection is forced before the level is passed on.
        /// </summary>
        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            FFImageLoading.Helpers.ServiceHelper.GetService<IImageService>().InvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            base.OnTrimMemory(level);
        }

        /// <summary>
        /// Stops the periodic sync check and the sync services whose intents this instance still
        /// holds.
        /// </summary>
        protected override void OnDestroy()
        {
            if (App.SyncService != null)
            {
                App.SyncService.StopPeriodicCheckToSync();
            }
            
            if (_syncIntent != null)
            {
                StopService(_syncIntent);
            }
            if (_syncFoldersIntent != null)
            {
                StopService(_syncFoldersIntent);
            }

            base.OnDestroy();
        }

        private void WireUpLongRunningTask()
        {
            // Registered on every resume and removed on every pause.
            WeakReferenceMessenger.Default.Register<BgSyncMessage>(this, OnBgSyncMessage);
            WeakReferenceMessenger.Default.Register<SyncMessage>(this, OnSyncMessage);
        }

        /// <summary>
        /// Start schedules the foreground-sync alarm and Stop cancels it; errors are logged so they
        /// do not escape the messenger callback.
        /// </summary>
        private void OnBgSyncMessage(object r, BgSyncMessage m)
        {
            try
            {
                switch (m.Value)
                {
                    case BgSyncMessage.BgSyncAction.Start:
                        _alarmScheduler.ScheduleForegroundSync(true);
                        break;
                    case BgSyncMessage.BgSyncAction.Stop:
                        _alarmScheduler.CancelForegroundSync();
                        break;
                }
            }
            catch (System.Exception ex)
            {
                App.Analytics?.LogException("Failed to start/stop background service", ex);
            }
        }

        /// <summary>
        /// Each start builds a new intent and overwrites the stored one, so a stop request stops
        /// the most recently started service of that kind. The option values are passed as string
        /// extras produced by ToString.
        /// </summary>
        private void OnSyncMessage(object r, SyncMessage m)
        {
            try
            {
                switch (m.Value)
                {
                    case SyncMessage.SyncAction.StartSync:
                        _syncIntent = new Intent(this, typeof(SyncTask_droid));
                        _syncIntent.PutExtra("FULL", m.FullSync.ToString());
                        StartService(_syncIntent);
                        break;
                    case SyncMessage.SyncAction.StopSync:
                        if (_syncIntent != null)
                        {
                            StopService(_syncIntent);
                        }
                        break;
                    case SyncMessage.SyncAction.StartSyncFolders:
                        _syncFoldersIntent = new Intent(this, typeof(SyncFoldersTask_droid));
                        _syncFoldersIntent.PutExtra("AUTO", m.Auto.ToString());
                        _syncFoldersIntent.PutExtra("FULL", m.FullSync.ToString());
                        StartService(_syncFoldersIntent);
                        break;
                    case SyncMessage.SyncAction.StopSyncFolders:
                        if (_syncFoldersIntent != null)
                        {
                            StopService(_syncFoldersIntent);
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                App.Analytics?.LogException("Failed to start/stop service", ex);
            }
        }

        /// <summary>
        /// Static, so the last seen system language outlives activity instances within the process;
        /// it is null until OnCreate first runs on API 24 or later.
        /// </summary>
        private static string currentLanguage;
    }

    /// <summary>
    /// Application class for the process; it builds the MAUI app through the shared MauiProgram.
    /// </summary>
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override MauiApp CreateMauiApp()
        {
            return Lorvevo.Mobile.MauiProgram.CreateMauiApp();
        }
    }
    
    // to avoid namespace conflict
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
    {

    }
}
