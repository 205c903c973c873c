/*
 * Reacts to the system clock being set. It initialises the app for background work, loads the
 * stored user's preferences when none are in memory, and, if sync mode is on, has AlarmScheduler
 * schedule a foreground sync. Being async void, OnReceive returns at its first await.
 */
using Android.App;
using Android.Content;
using Lorvevo.Maui.Droid.Services;

namespace Lorvevo.Maui.Droid.Services;

[BroadcastReceiver(Enabled = true, Exported = true)]
[IntentFilter(new[] { "android.intent.action.TIME_SET" }, Priority = (int)IntentFilterPriority.LowPriority, Categories = new[] { "android.intent.category.DEFAULT" })]
public class TimeChangedReceiver : BroadcastReceiver
{
    public async override void OnReceive(Context context, Intent intent)
    {
        if (intent.Action == "android.intent.action.TIME_SET")
        {
            Android.Util.Log.Debug("SyncFoldersWorker", "** TIME CHANGED RECEIVED");

            await App.InitFromBackground(new Logger_droid());
            if (App.CurrentUserPrefs == null)
            {
                // The email comes from the app settings and defaults to empty.
                string userEmailUsed = App.AppSettings.Get<string>("user_email", string.Empty);
                App.CurrentUserPrefs = await App.Database.GetUserPreferences(userEmailUsed, App.PathSeparator, true);
            }

            if (App.CurrentUserPrefs.SyncModeOn)
            {
                AlarmScheduler scheduler = new AlarmScheduler();
                scheduler.ScheduleForegroundSync(true);
            }
        }
    }
}
