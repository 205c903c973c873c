/*
 * Platform effect that underlines an Android TextView: it sets the UnderlineText paint flag when
 * attached, clears it when detached, and sets it again whenever the label's Text or FormattedText
 * changes.
 */
using System;
using Android.Graphics;
using Microsoft.Maui.Controls.Platform;
using Android.Runtime;
using Android.Widget;

namespace Lorvevo.Maui.Droid.Effects
{
    public class UnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            this.SetUnderline(true);
        }

        protected override void OnDetached()
        {
            SetUnderline(false);
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            if (args.PropertyName == Microsoft.Maui.Controls.Label.TextProperty.PropertyName ||
                args.PropertyName == Microsoft.Maui.Controls.Label.FormattedTextProperty.PropertyName)
            {
                this.SetUnderline(true);
            }
        }

        void SetUnderline(bool underlined)
        {
            try
            {
                var label = (TextView)this.Control;

                // OR sets only the underline bit, so repeated calls do no harm. AND with the
                // complement clears just that bit and leaves the other paint flags as they were.
                if (underlined)
                    label.PaintFlags |= PaintFlags.UnderlineText;
                else
                    label.PaintFlags &= ~PaintFlags.UnderlineText;
            }
            catch (Exception ex)
            {
                // A control that is not a TextView fails the cast and is only logged, so the
                // effect does nothing on it.
                App.Analytics.LogException("UnderlineEffect.SetUnderline", ex);
            }
        }
    }
}
