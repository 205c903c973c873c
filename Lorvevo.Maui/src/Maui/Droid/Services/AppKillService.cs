/*
 * Android service that marks the app open when started and closed when its task is removed.
 * StopWithTask false lets it receive that removal.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Lorvevo.Maui.Droid.Services
{
    // Suit la fermeture de l'application par l'utilisateur (balayée des applications récentes)
    [Service(Exported = false, StopWithTask = false)]
    public class AppKillService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            App.IsAppInOpen = true;
            // Not restarted by the system if killed.
            return StartCommandResult.NotSticky;
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            App.IsAppInOpen = false;
            StopSelf();
            base.OnTaskRemoved(rootIntent);
        }
    }
}
