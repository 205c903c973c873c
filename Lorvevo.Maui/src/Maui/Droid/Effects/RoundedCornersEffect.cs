/*
 * Rounds the corners of the native view under an element. The radius comes from the matching
 * shared effect attached to that element, or 0 when none is found.
 */
using System;
using System.Linq;
using Android.Widget;
using Microsoft.Maui.Controls.Platform;

namespace Lorvevo.Maui.Droid.Effects
{
    public class RoundedCornersEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                var radius = Element.Effects.OfType<Lorvevo.Effects.RoundedCornersEffect>().FirstOrDefault()?.Radius ?? 0;
                if (Control is ImageView imageView)
                {
                    // Images are clipped from a pre-draw listener, with the radius first converted
                    // from dp to pixels.
                    imageView.ViewTreeObserver.AddOnPreDrawListener(new MyOnPreDrawListener(AndroidUtils.ConvertDpToPx(imageView.Context, radius), imageView));
                }
                else if (Control != null)
                {
                    // Other native views are clipped to an outline built from the element and
                    // radius.
                    Control.OutlineProvider = new CornerRadiusOutlineProvider(Element, radius);
                    Control.ClipToOutline = true;
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("RoundedCornersEffect.OnAttached", ex);
            }
        }

        protected override void OnDetached()
        {
            // Turning clipping off is all this undoes; a failure while attaching was only logged.
            if (Control != null)
                Control.ClipToOutline = false;
        }
    }
}
