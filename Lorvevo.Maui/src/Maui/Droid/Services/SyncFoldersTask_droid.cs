/*
 * Started service that runs the device-folder backup through App.SyncService.SyncFolders. It reads
 * the AUTO and FULL extras, treating missing or unparsable values as false, and launches the sync
 * without awaiting it. All starts share one token, which OnDestroy cancels.
 */
using Android.OS;
using Android.App;
using System.Threading;
using Android.Util;
using Android.Content;
using Android.Locations;

namespace Lorvevo.Maui.Droid.Services;

[Service]
public class SyncFoldersTask_droid : Service
{
    private CancellationTokenSource _cts;

    public override IBinder OnBind(Intent intent)
    {
        return null;
    }

    // Sauvegarde des dossiers de l'appareil (SyncMessage StartSyncFolders), extras AUTO et FULL
    public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
    {
        _cts ??= new CancellationTokenSource();
        bool.TryParse(intent?.GetStringExtra("AUTO"), out bool auto);
        bool.TryParse(intent?.GetStringExtra("FULL"), out bool full);
        _ = App.SyncService.SyncFolders(auto, full, _cts.Token);
        return StartCommandResult.NotSticky;
    }

    public override void OnDestroy()
    {
        _cts?.Cancel();
        _cts?.Dispose();

        base.OnDestroy();
    }
}
