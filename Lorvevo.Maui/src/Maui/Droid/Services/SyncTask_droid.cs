/*
 * Started service that runs the gallery scan through App.SyncService.Sync with the FULL extra,
 * which is false when absent or unparsable. The sync is not awaited; all starts share one token,
 * which is cancelled in OnDestroy.
 */
using Android.OS;
using Android.App;
using System.Threading;
using Android.Util;
using Android.Content;

namespace Lorvevo.Maui.Droid.Services;

[Service]
public class SyncTask_droid : Service
{
    private CancellationTokenSource _cts;

    public override IBinder OnBind(Intent intent)
    {
        return null;
    }

    // Analyse de la galerie (SyncMessage StartSync), extra FULL
    public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
    {
        _cts ??= new CancellationTokenSource();
        bool.TryParse(intent?.GetStringExtra("FULL"), out bool full);
        _ = App.SyncService.Sync(full, _cts.Token);
        return StartCommandResult.NotSticky;
    }

    public override void OnDestroy()
    {
        _cts?.Cancel();
        _cts?.Dispose();

        base.OnDestroy();
    }
}
