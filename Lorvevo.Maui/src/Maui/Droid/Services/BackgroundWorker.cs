/*
 * WorkManager worker that starts the app from the background and syncs folders in automatic mode,
 * unless a foreground sync is running.
 */
using Android.Content;
using AndroidX.Work;
using System;
using System.Threading;

namespace Lorvevo.Maui.Droid.Services
{
    // Vérification périodique (WorkManager, "SyncFoldersWorker") : sauvegarde des nouveaux fichiers en mode automatique
    public class BackgroundWorker : Worker
    {
        public BackgroundWorker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        public override Result DoWork()
        {
            var logger = new Logger_droid(ApplicationContext);
            try
            {
                // DoWork runs on a worker thread, so waiting on the async calls blocks only that
                // thread.
                App.InitFromBackground(logger).GetAwaiter().GetResult();
                var prefs = App.CurrentUserPrefs;
                // Skipped runs still report success, so WorkManager does not retry them.
                if (prefs == null || !prefs.SyncModeOn || prefs.SyncPeriodicity != Lorvevo.Models.Database.PeriodicityEnum.AUTO || ForegroundSyncService.IsBusy)
                    return Result.InvokeSuccess();

                logger.Log("BG_WORKER_STEP", "SyncFolders");
                App.SyncService.SyncFolders(true, false, CancellationToken.None, logger).GetAwaiter().GetResult();
                return Result.InvokeSuccess();
            }
            catch (Exception ex)
            {
                logger.Log("BG_WORKER_STEP", "Exception: " + ex);
                // Any exception asks WorkManager to retry later.
                return Result.InvokeRetry();
            }
        }
    }
}
