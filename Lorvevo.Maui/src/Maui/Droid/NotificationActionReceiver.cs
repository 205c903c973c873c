/*
 * Handles the pause and resume actions from transfer notifications by forwarding them to the app's
 * transfer manager. On resume, if the app is not open and the foreground sync service is not busy,
 * it also starts that service with ONLY_TRANSFERS set, so the resumed transfer has a foreground
 * service to run in.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using Lorvevo.Maui.Droid.Services;
using Application = Android.App.Application;

namespace Lorvevo.Maui.Droid
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class NotificationActionReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;
            // Any other action string is ignored.
            if (action == "PAUSE_TRANSFERS")
            {
                App.TransferManager.PauseCurrentTransfer();
            }
            else if (action == "RESUME_TRANSFERS")
            {
                App.TransferManager.ResumeCurrentTransfer();
                if (!App.IsAppInOpen && !ForegroundSyncService.IsBusy)
                {
                    Intent foregroundIntent = new Intent(Application.Context, typeof(ForegroundSyncService));
                    foregroundIntent.PutExtra("ONLY_TRANSFERS", true);
                    ContextCompat.StartForegroundService(Application.Context, foregroundIntent);
                }
            }
        }
    }
}
