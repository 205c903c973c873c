/*
 * Starts the app and logs the user out, and holds state shared across the app. Init waits until
 * the local database reports it is ready, then hooks notification handling and starts deleting old
 * app downloads without awaiting it. It then picks the first page: the main page if a session id
 * is stored, onboarding on the very first launch, and login otherwise. Logout undoes the session:
 * it clears the stored keys, the cached user data and pages, the transfer manager and background
 * sync, then returns to login. The static dictionaries and the bag are shared, process-wide
 * collections.
 */
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Database;
using Lorvevo.Maui.Messages;
using Lorvevo.Services;
using Lorvevo.Views;

namespace Lorvevo;

public partial class App
{
    /// <summary>
    /// Resolved from the service container on every read, not cached here.
    /// </summary>
    public static IMediaReader MediaReader => Services.GetService<IMediaReader>();

    // Dossiers et albums en cours de récupération côté serveur (TransferManager), mots de passe des albums business
    public static Dictionary<string, bool> GettingMoreFolders { get; } = new();
    public static Dictionary<string, bool> GettingMoreAlbums { get; } = new();
    public static Dictionary<string, string> AlbumPasswords { get; } = new();
    public static System.Collections.Concurrent.ConcurrentBag<Lorvevo.Models.MediaItem> MediaItems { get; } = new();

    /// <summary>
    /// Démarrage : base de données, notifications, puis présentation (première fois), connexion ou page principale
    /// </summary>
    private async void Init()
    {
        // Init is async void, so any exception is logged here; no caller could observe it.
        try
        {
            IsAppInOpen = true;
            if (_database == null)
            {
                _database = new LorvevoDatabase(UtilsMobile.IsFirstLaunchEver == true);
                _database.Initialized += (_, _) => _databaseInitialized = true;
                // Polls every 100 ms until the Initialized event has fired or IsInitialized is
                // already true. The property check covers initialization that finished before the
                // handler was attached.
                while (!_databaseInitialized && !_database.IsInitialized)
                {
                    await Task.Delay(100);
                }
            }

            NotificationManager.NotificationReceived += NotificationManager_NotificationReceived;
            // Discarded task: cleanup runs in the background while startup continues to page
            // selection.
            _ = DeleteOldAppDownloads();

            // A non-empty stored session id means the user is still signed in, so their
            // preferences are loaded by stored email before the main page is shown.
            if (!string.IsNullOrEmpty(AppSettings.Get("session_id", "")))
            {
                CurrentUserPrefs = await Database.GetUserPreferences(AppSettings.Get("user_email", ""), PathSeparator);
                MainPage = new MainPage();
            }
            else if (UtilsMobile.IsFirstLaunchEver == true)
            {
                MainPage = new NavigationPage(new OnBoardingPage());
            }
            else
            {
                MainPage = new NavigationPage(new LoginPage());
            }
        }
        catch (Exception e)
        {
            Analytics.LogException("App.Init", e);
        }
    }

    /// <summary>
    /// Déconnexion : oublie la session et les données de l'utilisateur, arrête les transferts et la sauvegarde, retour à la connexion
    /// </summary>
    public static void Logout()
    {
        // Removing these keys makes the session_id check in Init fail on the next start, which
        // sends the user to login.
        foreach (var key in new[] { "session_id", "user_email", "space_name", "login_type" })
        {
            AppSettings.Remove(key);
        }

        _userInfo = null;
        _userSessionInfo = null;
        _userContacts = null;
        _deviceContacts = null;
        _userTags = null;
        _galleryPage = null;
        _contactsPage = null;
        KillTransferManager();
        // Tells the background sync listener, through the weak-reference messenger, to stop for
        // the signed-out user.
        WeakReferenceMessenger.Default.Send(new BgSyncMessage(BgSyncMessage.BgSyncAction.Stop));
        CurrentUserPrefs = null;
        Current.MainPage = new NavigationPage(new LoginPage());
    }

    public static void SaveCurrentUserPrefs()
    {
        if (CurrentUserPrefs != null)
        {
            // Nothing is saved when there are no preferences or when Database is null.
            Database?.SaveUserPreferences(CurrentUserPrefs);
        }
    }

    // Compte d'organisation (informations de l'utilisateur)
    public static bool IsBusiness()
    {
        // False both when user info is not loaded and when Organisation is anything but true.
        return _userInfo?.Organisation == true;
    }
}
