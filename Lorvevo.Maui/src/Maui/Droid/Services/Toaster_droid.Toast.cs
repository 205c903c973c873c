/*
 * Shows colored toasts on the main thread, skipping empty messages and repeats of the last one.
 */
using Android.Widget;
using Microsoft.Maui.ApplicationModel;

namespace Lorvevo.Maui.Droid.Services;

public partial class Toaster_droid
{
    // Un même message n'est pas répété tant que le précédent est affiché
    private void ShowToast(string message, Android.Graphics.Color color, bool longTime)
    {
        if (string.IsNullOrEmpty(message))
            return;

        var now = DateTime.UtcNow;
        // A different message shows at once, even while the last toast is still up.
        if (message == _lastMessage && (now - _lastMessageTimestamp).TotalMilliseconds < TOAST_DURATION)
            return;

        _lastMessage = message;
        _lastMessageTimestamp = now;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The previous toast is cancelled, so toasts do not queue.
            _toast?.Cancel();
            _toast = Toast.MakeText(Android.App.Application.Context, message, longTime ? ToastLength.Long : ToastLength.Short);
            // View may be null; in that case the background color is left out.
            _toast.View?.SetBackgroundColor(color);
            _toast.Show();
        });
    }
}
