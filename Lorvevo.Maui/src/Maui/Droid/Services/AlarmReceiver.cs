/*
 * Runs each time the scheduled alarm fires. It starts the foreground sync service unless that
 * service reports it is already busy, then schedules the next alarm.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using Android.Util;
using Microsoft.Extensions.DependencyInjection;
using Lorvevo.Services;
using Android.Content.PM;
using Android.Media;
using AndroidX.Core.App;
using static Android.Services.Media.MediaBrowserService;
using Application = Android.App.Application;

namespace Lorvevo.Maui.Droid.Services
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Log.Debug("SyncFoldersWorker", "** ALARM RECEIVED");
            if (!ForegroundSyncService.IsBusy)
            {
                try
                {
                    Intent foregroundIntent = new Intent(Application.Context, typeof(ForegroundSyncService));
                    ContextCompat.StartForegroundService(Application.Context, foregroundIntent);
                }
                catch (System.Exception ex)
                {
                    // A failed start is logged and not rethrown, so the rescheduling below still
                    // runs.
                    App.Analytics?.LogException("OnReceive->StartForegroundService", ex);
                }
            }
            // Rescheduled whether the service was started, skipped as busy, or threw, so a single
            // failure does not end the chain of alarms.
            AlarmScheduler alarmScheduler = new AlarmScheduler();
            alarmScheduler.ScheduleForegroundSync(false);
        }
    }
}
