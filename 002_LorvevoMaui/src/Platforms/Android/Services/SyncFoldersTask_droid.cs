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

    public override void OnDestroy()
    {
        _cts?.Cancel();
        _cts?.Dispose();

        base.OnDestroy();
    }
}
