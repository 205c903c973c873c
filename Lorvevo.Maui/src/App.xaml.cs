/*
 * Holds the app's shared state in static members: lazily created services such as the REST client,
 * preferences, transfer manager and analytics, plus cached server data such as user info, session
 * info, contacts and tags. Cached getters load through the REST client and keep the result until a
 * forced refresh. A failed or non-OK response leaves the cache as it was, so a later call tries
 * again. InitFromBackground opens the database, loads user preferences and sets up notifications
 * for a background worker, and does nothing once the database exists. The lifecycle overrides set
 * up crash reporting and image loading at start, and pass resume to the visible page's view model.
 */
using Lorvevo.Database;
using Lorvevo.Extensions;
using Lorvevo.Logger;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Config;
using FFImageLoading.Helpers;
using Lorvevo.Maui.Messages;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using SQLite;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Core.Primitives;
using Lorvevo.Events;

namespace Lorvevo;

public partial class App : Application
{
    /// <summary>
    /// Set by the database's Initialized event. InitFromBackground polls it until the database is
    /// ready.
    /// </summary>
    private static bool _databaseInitialized;
    /// <summary>
    /// Cached result of GetFolderPathSeparator. Null or empty means it has not been computed yet.
    /// </summary>
    private static string _folderPathSeparator;
    private static UserInfoResponse _userInfo;
    private static LorvevoDatabase _database;
    private static TransferManager _transferManager;
    private static MobileRestClient _restClient;
    private static INotificationManager _notificationManager;
    private static Lorvevo.Services.Preferences _preferences;
    private static SyncService _syncService;
    private static LocalNotificationsService _localNotificationsService;
    private static AnalyticsService _analyticsService;
    private static ClipboardService _clipboardService;
    private static SessionInfo _userSessionInfo;
    /// <summary>
    /// Created with a count of one in the constructor, so only one GetUserSessionInfo call at a
    /// time can check and fill _userSessionInfo.
    /// </summary>
    private static SemaphoreSlim _semUserSessionInfo;
    public static IServiceProvider Services;
    private static MyGalleryPage _galleryPage;
    private static ContactsPage _contactsPage;
    private static List<Lorvevo.Models.Rest.Contact> _userContacts;
    private static List<Microsoft.Maui.ApplicationModel.Communication.Contact> _deviceContacts;
    private static List<Tag> _userTags;

    /// <summary>
    /// A multi-character token used as the folder separator for data versions above 88, in place of
    /// "/".
    /// </summary>
    public static string PathSeparator => "<-|#|->";
    public static bool IsAppInOpen { get; set; }

    public App(IServiceProvider provider)
    {
        InitializeComponent();
        Services = provider;
        MainPage = new ContentPage();
        _semUserSessionInfo = new SemaphoreSlim(1, 1);
        // Services and the semaphore are assigned first, so Init and any static getter it reaches
        // can rely on them.
        Init();
    }

    public static MyGalleryPage GetGalleryPage()
    {
        _galleryPage ??= new MyGalleryPage();
        return _galleryPage;
    }

    public static ContactsPage GetContactsPage()
    {
        _contactsPage ??= new ContactsPage();
        return _contactsPage;
    }

    public static bool IsGuest()
    {
        // Compares the stored login type with "guest" using ordinal, case-sensitive equality. A
        // missing setting defaults to "" and gives false.
        return AppSettings.Get("login_type", "").Equals("guest");
    }

    public static async Task InitFromBackground(ILogger logger)
    {
        try
        {
            // Only the first call does any work. Later calls find the database set and return at
            // once.
            if (_database == null)
            {
                logger?.Log("BG_WORKER_STEP", $"Initializing Database");
                _database = new LorvevoDatabase(UtilsMobile.IsFirstLaunchEver == true);
                _database.Initialized += (_, _) => _databaseInitialized = true;
                // Waits in 100 ms steps until the Initialized handler sets the flag. It has no
                // timeout.
                while (!_databaseInitialized)
                {
                    await Task.Delay(100);
                }

                logger?.Log("BG_WORKER_STEP", $"Database initialized");

                var userEmail = AppSettings.Get("user_email", "");
                logger?.Log("BG_WORKER_STEP", $"User email is: {userEmail}");

                // Needs the database to be ready, which is why it follows the wait. An empty email
                // is passed through unchanged if no user is stored.
                CurrentUserPrefs = await Database.GetUserPreferences(userEmail, PathSeparator);

                // Assigns the notification manager directly, so a later read of the
                // NotificationManager property skips its service-provider lookup.
                _notificationManager = new Maui.Droid.Services.NotificationManager_droid();
                _notificationManager.Initialize();
                logger?.Log("BG_WORKER_STEP", $"Notification Manager initialized");
            }
        }
        catch (Exception e)
        {
            Analytics.LogException("App.InitFromBackground", e);
        }
    }

    private async Task DeleteOldAppDownloads()
    {
        try
        {
            await Task.Run(() =>
            {
                // Runs on a worker thread. A null or empty folder path, or a folder that does not
                // exist, deletes nothing.
                var folderPath = Services.GetService<IMediaReader>().GetDownloadFolder();

                if (!string.IsNullOrEmpty(folderPath))
                {
                    var di = new DirectoryInfo(folderPath);
                    if (di is { Exists: true })
                    {
                        var files = di.GetFiles();
                        // Deletes only the top-level files and leaves subdirectories alone. If one
                        // delete throws, the remaining files are skipped and the error is logged.
                        foreach (var file in files)
                            file.Delete();
                    }
                }
            });
        }
        catch (Exception e)
        {
            Analytics.LogException("App.DeleteOldAppDownloads", e);
        }
    }

    public static IPreferences AppSettings => Microsoft.Maui.Storage.Preferences.Default;

    public static async Task<SessionInfo> GetUserSessionInfo(string sessionId)
    {
        try
        {
            await _semUserSessionInfo?.WaitAsync()!;
            // Only the first successful fetch is stored. Later callers get the cached session
            // regardless of the sessionId they pass.
            if (_userSessionInfo == null)
            {
                var res = await RestClient.GetSessionInfo(sessionId);
                if (res is { StatusCode: System.Net.HttpStatusCode.OK, Result: not null })
                {
                    _userSessionInfo = res.Result;
                }
            }
        }
        catch (Exception ex)
        {
            Analytics.LogException($"GetUserSessionInfo", ex);
        }
        finally
        {
            _semUserSessionInfo?.Release();
        }

        return _userSessionInfo;
    }

    public static async Task<string> GetFolderPathSeparator()
    {
        if (string.IsNullOrEmpty(_folderPathSeparator))
        {
            // Computed once. For example, data version 89 gives "<-|#|->" and version 88 or lower
            // gives "/".
            _folderPathSeparator = await Preferences.GetDataVersion() > 88 ? PathSeparator : "/";
        }

        return _folderPathSeparator;
    }

    public static async Task<UserInfoResponse> GetUserInfo(CancellationToken ct)
    {
        if (_userInfo != null)
        {
            return _userInfo;
        }

        var res = await RestClient?.GetUserInfo(ct)!;
        // If the call was cancelled, any response is thrown away without caching, so the next call
        // fetches again.
        if (ct.IsCancellationRequested)
            return null;
        if (res is { StatusCode: System.Net.HttpStatusCode.OK, Result: not null })
        {
            _userInfo = res.Result;
            return _userInfo;
        }

        return null;
    }

    public static async Task InitContacts()
    {
        var res = await RestClient.GetContacts();
        if (res is { Result: { List: not null }, StatusCode: System.Net.HttpStatusCode.OK })
        {
            _userContacts = res.Result.List;
        }
    }

    public static async Task InitDeviceContacts()
    {
        // The whole permission check and contact read run off the calling thread. Without
        // permission, _deviceContacts keeps its previous value, which may be null.
        await Task.Run(async () =>
        {
            if (await UtilsMobile.CheckContactsPermissions(true))
            {
                var phoneContacts = await Microsoft.Maui.ApplicationModel.Communication.Contacts.GetAllAsync();
                if (phoneContacts != null)
                {
                    _deviceContacts = phoneContacts.ToList();
                }
            }
        });
    }

    public static async Task InitTags()
    {
        var res = await RestClient.GetUserTags();
        if (res is { Result: { List: not null }, StatusCode: System.Net.HttpStatusCode.OK })
        {
            _userTags = res.Result.List;
        }
    }

    private void NotificationManager_NotificationReceived(object sender, NotificationEventArgs e)
    {
        if (e?.NotificationType == NotificationType.Transfer)
        {
            var mainShell = Current.MainPage as TabbedPage;
            if (mainShell != null)
                mainShell.CurrentPage = mainShell.Children.FirstOrDefault(x => x is NavigationPage { RootPage: TransfersPage });
        }
    }

    public static LorvevoDatabase Database => _database;
    public static Lorvevo.Services.Preferences Preferences => _preferences ??= new Lorvevo.Services.Preferences();
    public static INotificationManager NotificationManager
    {
        get
        {
            // Resolved from the service provider and initialized once. Later reads reuse the same
            // instance.
            if (_notificationManager == null)
            {
                _notificationManager = Services.GetService<INotificationManager>();
                _notificationManager.Initialize();
            }

            return _notificationManager;
        }
    }

    public static SyncService SyncService => _syncService ??= new SyncService();
    public static LocalNotificationsService LocalNotificationsService => _localNotificationsService ??= new LocalNotificationsService();
    /// <summary>
    /// The analytics service is passed in, so reading RestClient also creates Analytics.
    /// </summary>
    public static MobileRestClient RestClient => _restClient ??= new MobileRestClient(Analytics);
    public static TransferManager TransferManager => _transferManager ??= new TransferManager();

    public static UserPreferences CurrentUserPrefs { get; set; }

    public static async void SetSyncModeOn(bool on)
    {
        // Acts only when the preferences object returns true for the change. Otherwise no message
        // is sent and nothing is saved.
        if (CurrentUserPrefs?.SetSyncModeOn(on) == true)
        {
            if (on)
            {
                // Turning sync on can be overturned here. For example, on=true with alarm
                // permission denied leads to a Stop message instead of Start.
                on = await UtilsMobile.CheckAlarmPermissions(true);
            }

            if (on)
                WeakReferenceMessenger.Default.Send(new BgSyncMessage(BgSyncMessage.BgSyncAction.Start));
            else
                WeakReferenceMessenger.Default.Send(new BgSyncMessage(BgSyncMessage.BgSyncAction.Stop));

            // Runs after the message is sent, whatever the final on value.
            SaveCurrentUserPrefs();
        }
    }

    public static async Task<List<Lorvevo.Models.Rest.Contact>> GetUserContacts(bool forceRefresh = false)
    {
        // forceRefresh reloads even if a list is cached. If the reload fails, the old list is
        // returned.
        if (_userContacts == null || forceRefresh)
        {
            await InitContacts();
        }
        return _userContacts;
    }

    public static async Task<List<Microsoft.Maui.ApplicationModel.Communication.Contact>> GetDeviceContacts(bool forceRefresh = false)
    {
        if (_deviceContacts == null || forceRefresh)
        {
            await InitDeviceContacts();
        }
        return _deviceContacts;
    }

    public static async Task<List<Tag>> GetUserTags()
    {
        // This getter has no refresh option. Only a direct call to InitTags replaces a cached
        // list.
        if (_userTags == null)
            await InitTags();

        return _userTags;
    }

    public static AnalyticsService Analytics => _analyticsService ??= new AnalyticsService(new FirebaseAnalyticsService());
    public static ClipboardService Clipboard => _clipboardService ??= new ClipboardService();

    public static void KillTransferManager()
    {
        _transferManager?.Stop();
        // Clearing the field makes the next TransferManager read build a new instance.
        _transferManager = null;
    }

    protected override void OnStart()
    {
        // Starts App Center with its Analytics and Crashes modules before any other startup work.
        AppCenter.Start("android={APP_CENTER_ANDROID_SECRET};" +
                                  "ios={APP_CENTER_IOS_SECRET};",
            typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Crashes));

        // Image downloads use this client, which asks servers for gzip-compressed responses.
        var httpClient = new System.Net.Http.HttpClient();
        httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));

        ServiceHelper.GetService<IImageService>().Initialize(new Configuration
        {
            HttpClient = httpClient
        });
    }

    protected override void OnSleep()
    {

    }

    protected override void OnResume()
    {
        try
        {
            if (MainPage != null)
            {
                if (MainPage is TabbedPage mainShell)
                {
                    var currentPage = mainShell.CurrentPage;
                    // Unwraps a tab's NavigationPage to reach the page actually shown.
                    if (currentPage is NavigationPage page)
                        currentPage = page.CurrentPage;

                    if (currentPage.BindingContext != null)
                    {
                        // Only pages whose binding context is a BaseViewModel get the resume call.
                        // Other pages are left untouched.
                        if (currentPage.BindingContext is ViewModels.BaseViewModel vm)
                        {
                            vm.OnResume();
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Errors are logged rather than rethrown, so a failing view model does not stop the
            // app from resuming.
            Analytics.LogException("App.OnResume", e);
        }
    }
}
