/*
 * Inflates the gallery_row layout into a RelativeLayout and exposes its three PhotoView children,
 * both individually and as an array for the swipable row contract. SetUploadedStatus updates the
 * three views in order and uses a shared counter stored in Tag to abandon a run once a newer call
 * on the same row has started.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Threading.Tasks;
using View = Android.Views.View;

namespace Lorvevo.Maui.Droid.Renderer
{
    public class GalleryRow : RelativeLayout, ISwipableRowView
    {
        public PhotoView PhotoView1 { get; private set; }
        public PhotoView PhotoView2 { get; private set; }
        public PhotoView PhotoView3 { get; private set; }

        public GalleryRow(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The layout is inflated without a root and then added as a child of this row.
            View view = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.gallery_row, null);
            if (view.Parent != null)
            {
                ((ViewGroup)view.Parent).RemoveView(view);
            }
            AddView(view);

            PhotoView1 = (PhotoView)FindViewById(Resource.Id.photoView1);
            PhotoView2 = (PhotoView)FindViewById(Resource.Id.photoView2);
            PhotoView3 = (PhotoView)FindViewById(Resource.Id.photoView3);
        }

        public ISwipablePhotoView[] GetPhotoViews()
        {
            return new ISwipablePhotoView[] { PhotoView1, PhotoView2, PhotoView3 };
        }

        /// <summary>
        /// The counter is static, so ids are unique across all rows rather than per row.
        /// </summary>
        static long sharedCellId = 0;
        /* Done that way because latching this layout on the listview, the rendering was not done properly.
         * There we load every image one after the other. */
        public async Task SetUploadedStatus()
        {
            long cellId = ++sharedCellId;
            // The counter resets at long.MaxValue, so the next increment starts again from 1
            // instead of overflowing.
            if (sharedCellId == long.MaxValue)
            {
                sharedCellId = 0;
            }
            Tag = cellId;
            await PhotoView1.SetUploadedStatus();
            // A newer call on this row replaces Tag while this one is awaiting. When that happens,
            // this older call stops before it updates the remaining views.
            if (cellId != (long)Tag)
            {
                return;
            }
            await PhotoView2.SetUploadedStatus();
            if (cellId != (long)Tag)
            {
                return;
            }
            await PhotoView3.SetUploadedStatus();
        }
    }
}
