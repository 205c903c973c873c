/*
 * Rounds the corners of an ImageView's bitmap just before the view draws. The pre-draw callback
 * copies the current bitmap into a new one masked by a rounded rectangle and swaps it into the
 * view. A flag limits this to one swap per listener, and any failure is logged instead of thrown
 * so drawing goes on.
 */
using Android.Graphics;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;
using Rect = Android.Graphics.Rect;
using RectF = Android.Graphics.RectF;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System;

namespace Lorvevo.Maui.Droid.Effects
{
    public class MyOnPreDrawListener : Java.Lang.Object, ViewTreeObserver.IOnPreDrawListener
    {
        double _radius;
        /// <summary>
        /// Set after the first swap. Without it, the rounded bitmap, which is now the view's
        /// drawable, would be rounded again on every frame.
        /// </summary>
        bool _rounded = false;
        ImageView _imgView;

        public MyOnPreDrawListener(double radius, ImageView imgView)
        {
            _radius = radius;
            _imgView = imgView;
        }

        public bool OnPreDraw()
        {
            try
            {
                // Only a BitmapDrawable that holds a bitmap qualifies. Other drawables, or a view
                // with no image yet, are left alone and checked again on the next pre-draw.
                if (!_rounded && _imgView.Drawable != null && 
                    _imgView.Drawable is BitmapDrawable && 
                    ((BitmapDrawable)_imgView.Drawable).Bitmap != null)
                {
                    Bitmap bitmap = ((BitmapDrawable)_imgView.Drawable).Bitmap;

                    Bitmap roundedBitmap = GetRoundedCornerBitmap(bitmap, (int)_radius);

                    if (roundedBitmap?.IsRecycled == true)
                    {
                        App.Analytics.LogException("GetFromCache", new Exception("Going to set null bitmap (5)"));
                    }
                    _imgView.SetImageBitmap(roundedBitmap);
                    _rounded = true;
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("RoundedCornersEffect.OnPreDraw", ex);
            }
            // Returning true lets the current draw pass proceed, even after an exception.
            return true;
        }

        /// <summary>
        /// Paints an opaque black rounded rectangle on a transparent ARGB canvas the size of the
        /// source. It then draws the source with SrcIn, which keeps source pixels only where the
        /// rectangle left alpha, so the corners stay transparent. The radius is in pixels and was
        /// truncated by the caller, so 12.7 arrives here as 12.
        /// </summary>
        private Bitmap GetRoundedCornerBitmap(Bitmap bitmap, int pixels)
        {
            Bitmap output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(output);
            Paint paint = new Paint();
            Rect rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
            RectF rectF = new RectF(rect);
            float roundPx = pixels;

            paint.AntiAlias = true;
            canvas.DrawARGB(0, 0, 0, 0);
            paint.Color = Color.Black;
            canvas.DrawRoundRect(rectF, roundPx, roundPx, paint);
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bitmap, rect, rect, paint);

            return output;
        }
    }
}
