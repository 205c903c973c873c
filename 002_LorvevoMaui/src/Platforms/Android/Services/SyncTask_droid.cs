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

    public override void OnDestroy()
    {
        _cts?.Cancel();
        _cts?.Dispose();

        base.OnDestroy();
    }
}
