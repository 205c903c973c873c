/*
 * Subclasses the compatibility ProgressBarRenderer, adding nothing beyond the context constructor.
 */
using Android.Content;
using Lorvevo.Maui.Droid.Renderer;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;

namespace Lorvevo.Maui.Droid.Renderer;

public class ThinProgressBarRenderer : ProgressBarRenderer
{
    public ThinProgressBarRenderer(Context context) : base(context)
    {
    }
}
