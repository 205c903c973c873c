/*
 * Extends ImageView so that it never draws a bitmap that has already been recycled. Before each
 * draw it checks the bitmap of the current BitmapDrawable, and if that bitmap is recycled it logs
 * an analytics event and clears the image, so the view draws empty instead.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using System;
using System.Collections.Generic;
using Lorvevo.Maui.Droid.Renderer;

namespace Lorvevo.Maui.Droid.Renderer;

public class CustomImageViewGallery : ImageView
{
    public CustomImageViewGallery(Context context) : base(context) { }

    public CustomImageViewGallery(Context context, IAttributeSet attrs) : base(context, attrs) { }

    public CustomImageViewGallery(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

    public CustomImageViewGallery(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

    protected CustomImageViewGallery(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

    protected override void OnDraw(Canvas canvas)
    {
        var bmp = (Drawable as BitmapDrawable)?.Bitmap;
        if (bmp != null && bmp.IsRecycled)
        {
            App.Analytics.LogEvent("RecycledImage", new Dictionary<string, string>() { { "location", "GalleryListViewRenderer" } });
            // Clearing happens before base.OnDraw because Android throws when asked to draw a
            // recycled bitmap.
            SetImageBitmap(null);
        }

        base.OnDraw(canvas);
    }
}
