/*
 * Restyles the compatibility switch on Android. When an element is attached, it empties the on/off
 * labels, sets a custom thumb and thumb padding, sets a 38 dp minimum width and picks the on or
 * off track drawable. Each later IsToggled change vibrates briefly and swaps the track through the
 * main thread.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat;
using Microsoft.Maui.Controls.Platform;
using System;
using System.ComponentModel;

namespace Lorvevo.Maui.Droid.Renderer;

public class SwitchCustomRenderer : SwitchRenderer
{
    public SwitchCustomRenderer(Context context) : base(context)
    {

    }

    protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
    {
        base.OnElementChanged(e);
        if (e.NewElement != null)
        {
            if (Control != null)
            {
                bool flag = Control.Checked;
                Control.SetMinWidth(0);
                // GetDimension returns the resource in pixels as a float, which is truncated to
                // int here.
                Control.ThumbTextPadding = (int)Resources.GetDimension(Resource.Dimension.toggle_thumbTextPadding);
                Control.SetThumbResource(Resource.Drawable.toggle_thumb);
                SetTrackColor();
                Control.TextOff = "";
                Control.TextOn = "";
                Control.SwitchMinWidth = (int)AndroidUtils.ConvertDpToPx(Context, 38);
            }
        }
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only IsToggled triggers this feedback. The track is chosen from Element.IsToggled at the
        // moment the queued action runs.
        if (e.PropertyName.Equals("IsToggled"))
        {
            MainThread.BeginInvokeOnMainThread(new System.Action(() =>
            {
                Vibrate();
                SetTrackColor();
            }));
        }        

        base.OnElementPropertyChanged(sender, e);
    }

    private void Vibrate()
    {
        try
        {
            Android.OS.Vibrator vibrator = null;
            if (OperatingSystem.IsAndroidVersionAtLeast(31))
            {
                VibratorManager vibratorManager = (VibratorManager)Context.GetSystemService(Context.VibratorManagerService);
                vibrator = vibratorManager.DefaultVibrator;
            }
            else
            {
                vibrator = (Android.OS.Vibrator)Context.GetSystemService(Context.VibratorService);
            }

            // From API 26 this is a 50 ms one-shot at the default amplitude, and older versions
            // use the millisecond overload. Any failure, including a missing vibrator service, is
            // logged rather than thrown.
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                vibrator.Vibrate(VibrationEffect.CreateOneShot(50, -1));
            }
            else
            {
                vibrator.Vibrate(50);
            }
        }
        catch (Exception exc)
        {
            App.Analytics.LogException("SwitchCustomRenderer.Vibrate", exc);
        }
    }

    private void SetTrackColor()
    {
        // The whole track drawable is swapped instead of tinted, so the on and off looks come
        // entirely from the toggle_track_on and toggle_track_off resources.
        if (Element.IsToggled)
        {
            Control.SetTrackResource(Resource.Drawable.toggle_track_on);
        }
        else
        {
            Control.SetTrackResource(Resource.Drawable.toggle_track_off);
        }
    }
}
