/*
 * Runs a photo sync as an Android foreground service, started either for a full sync or, with the
 * ONLY_TRANSFERS extra, just to wait for pending transfers. OnStartCommand posts an ongoing
 * notification, creates a cancellation source and hands off to a thread-pool task that initializes
 * the app and then calls StartSync. StartSync updates the same notification with the outcome and
 * always leaves the foreground state in its finally block. OnDestroy cancels the running work
 * through StopSync. Bound clients reach the live instance through LocalBinder.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Lorvevo.Models.Database;
using Android.Graphics;
using AndroidX.Core.App;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Networking;
using Android.Gms.Common.Apis;
using Android.Runtime;

namespace Lorvevo.Maui.Droid.Services
{
    [Service(ForegroundServiceType = global::Android.Content.PM.ForegroundService.TypeDataSync)]
    public class ForegroundSyncService : Service
    {
        /// <summary>
        /// Static, so it is shared by every instance; set before any work starts and cleared only
        /// in StartSync's finally, so a start arriving mid-run is ignored.
        /// </summary>
        public static bool IsBusy { get; private set; } = false;
        NotificationCompat.Builder notification;
        /// <summary>
        /// Notification id reused by every StartForeground call, so each call replaces the same
        /// notification instead of adding a second one.
        /// </summary>
        private int myId = new object().GetHashCode();
        private readonly IBinder binder = new LocalBinder();
        private CancellationTokenSource cts;
        private Logger_droid logger;


        /// <summary>
        /// OnCreate stores the service in this binder, so GetService returns the running instance
        /// to a bound client.
        /// </summary>
        public class LocalBinder : Binder
        {
            internal ForegroundSyncService Service;

            public ForegroundSyncService GetService()
            {
                return Service;
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return binder;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            logger = new Logger_droid(ApplicationContext);
            ((LocalBinder)binder).Service = this;
        }

        // Lancé par l'alarme (sauvegarde complète) ou par la notification des transferts (extra ONLY_TRANSFERS)
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A start arriving during a run is dropped; NotSticky means the system does not
            // recreate the service after killing it.
            if (IsBusy)
                return StartCommandResult.NotSticky;

            IsBusy = true;
            // The builder is kept in a field so StartSync can change its title and repost it under
            // the same id.
            notification = new NotificationCompat.Builder(this, "progress_fg")
                .SetSmallIcon(Resource.Drawable.ic_stat_lorvevo)
                .SetContentTitle(Lorvevo.Core.Resources.CommonStrings.gallery_analysing)
                .SetOngoing(true);
            StartForeground(myId, notification.Build());

            cts = new CancellationTokenSource();
            var ct = cts.Token;
            // A null intent or a missing extra counts as a full sync.
            bool onlyTransfers = intent?.GetBooleanExtra("ONLY_TRANSFERS", false) ?? false;
            // The start command returns at once; app initialization must finish before StartSync
            // because StartSync reads App state.
            Task.Run(async () =>
            {
                await App.InitFromBackground(logger);
                await StartSync(onlyTransfers, ct);
            });
            return StartCommandResult.NotSticky;
        }

        public override void OnDestroy()
        {
            StopSync();
            base.OnDestroy();
        }

        public async Task StartSync(bool onlyTransfers, CancellationToken ct)
        {
            try
            {
                IsBusy = true;

                logger?.Log("FOREGROUND_SYNC_SERVICE", "START");

                // With no internet the notification shows the no-connection title and the method
                // returns early; the finally block still clears IsBusy and leaves the foreground
                // state.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    logger?.Log("FOREGROUND_SYNC_SERVICE", "No network connection");
                    this.notification.SetContentTitle(Lorvevo.Core.Resources.CommonStrings.bg_sync_no_connection);
                    this.notification.SetAutoCancel(false);
                    StartForeground(myId, notification.Build());
                    return;
                }

                // Polls once a second until the prefs are loaded, because the notification fetch
                // below needs UserEmail; the token is not checked in this loop.
                while (App.CurrentUserPrefs == null)
                {
                    logger?.Log("SYNC_FOLDERS", "Waiting for CurrentPrefs not to be null");
                    await Task.Delay(1000);
                }


                if (!onlyTransfers)
                {
                    logger?.Log("FOREGROUND_SYNC_SERVICE", "FetchLocalNotifications");
                    await App.LocalNotificationsService?.FetchLocalNotifications(App.CurrentUserPrefs.UserEmail);

                    logger?.Log("FOREGROUND_SYNC_SERVICE", "SyncFolders");
                    var syncResult = await App.SyncService.SyncFolders(true, true, ct, logger);

                    // Once cancellation is requested the title is left alone; otherwise a true
                    // result shows the new-photos text and false the no-photos text.
                    if (!ct.IsCancellationRequested)
                    {
                        if (syncResult)
                        {
                            this.notification.SetContentTitle(Lorvevo.Core.Resources.CommonStrings.bg_sync_new_photos_found);
                            this.notification.SetAutoCancel(false);
                            StartForeground(myId, notification.Build());
                        }
                        else
                        {
                            this.notification.SetContentTitle(Lorvevo.Core.Resources.CommonStrings.bg_sync_no_photos_found);
                            this.notification.SetAutoCancel(false);
                            StartForeground(myId, notification.Build());
                        }
                    }
                }
                else
                {
                    // A transfer-only run just waits for pending transfers and keeps the initial
                    // title.
                    await App.SyncService.WaitTransfers();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the finally block below still runs.
                logger?.Log("FOREGROUND_SYNC_SERVICE", "Exception: " + ex.ToString());
            }
            finally
            {
                IsBusy = false;
                logger?.Log("FOREGROUND_SYNC_SERVICE", "Sync Stopping!");

                // On API 24 and above the notification is removed with StopForeground(Remove); on
                // older versions the service calls StopSelf instead.
                if(OperatingSystem.IsAndroidVersionAtLeast(24))
                    StopForeground(StopForegroundFlags.Remove);
                else
                    StopSelf();
            }
        }

        public void StopSync()
        {
            logger?.Log("SYNC_SERVICE", "StopSync");
            // Cancels, disposes and clears the source, so a later call with no source does
            // nothing.
            cts?.Cancel();
            cts?.Dispose();
            cts = null;
        }
    }
}
