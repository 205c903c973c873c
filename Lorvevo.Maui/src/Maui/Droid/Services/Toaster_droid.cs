/*
 * Shows success and error toasts tinted with background colours read from the app's color
 * resources, and ShowToast does the display. Errors always use the short duration, while a success
 * can ask for the long one.
 */
using Android.Widget;
using Lorvevo.Services;
using Android.Graphics;
using Android.Content.Res;
using AndroidX.Core.Content;
using Android.App;

namespace Lorvevo.Maui.Droid.Services;

public partial class Toaster_droid : IToaster
{
    private const int TOAST_DURATION = 3500;
    private string _lastMessage = string.Empty;
    private DateTime _lastMessageTimestamp = DateTime.MinValue;
    private Toast _toast;

    public void ShowSuccess(string message, bool longTime = false)
    {
        ShowToast(message, new Android.Graphics.Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.BACKGROUND_SUCCESS)), longTime);
    }

    public void ShowError(string message)
    {
        ShowToast(message, new Android.Graphics.Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.BACKGROUND_ERROR)), false);
    }
}
