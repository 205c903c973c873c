/*
 * Supplies the rows of a photo gallery list from a flat list of MediaRow items. Items with a Title
 * are header rows (view type 1), and all others are photo rows (view type 0). Each photo row holds
 * three PhotoViews, each sized to a third of the row width. Their taps are forwarded through this
 * adapter's own PhotoTapped event. Multi-select state is pushed to every GalleryRow in _allViews,
 * a sync that ends with changes triggers SoftRefresh, and Dispose unhooks and cleans every photo
 * view before unregistering from the messenger.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using System;
using System.Collections.Generic;
using Java.Lang;
using Lorvevo.GestureRecognizers;
using View = Android.Views.View;

namespace Lorvevo.Maui.Droid.Renderer
{
    public class GalleryAdapter : SwipablePhotosAdapter<MediaRow>
    {
        public event EventHandler<TapLongTapCommandArgs> PhotoTapped;

        private Context _context;
        private List<MediaRow> _items;
        private int _rowWidth;

        public GalleryAdapter(Context context, List<MediaRow> items, int rowWidth, bool multiSelectOn) : base(context, Resource.Layout.gallery_row, items)
        {
            _context = context;
            _items = items;
            _rowWidth = rowWidth;
            _multiSelectOn = multiSelectOn;

            // The messenger subscription is keyed on this adapter and stays active until Dispose
            // unregisters it, and only a sync ending with changes causes a refresh.
            WeakReferenceMessenger.Default.Register<SyncEventMessage>(this, (r, m) =>
            {
                if (m.Value == SyncEventMessage.SyncEvent.EndedWithChanges)
                {
                    SoftRefresh();
                }
            });
        }

        public void SetMultiSelectMode(bool onOff)
        {
            try
            {
                _multiSelectOn = onOff;
                // Only rows already held in _allViews are updated here, and an exception on any
                // row is logged rather than thrown to the caller.
                foreach (GalleryRow gr in _allViews)
                {
                    gr.PhotoView1.SetMultiSelectOn(_multiSelectOn);
                    gr.PhotoView2.SetMultiSelectOn(_multiSelectOn);
                    gr.PhotoView3.SetMultiSelectOn(_multiSelectOn);
                }
            }
            catch (System.Exception e)
            {
                App.Analytics.LogException("GalleryAdapter.SetMultiSelectMode", e);
            }
        }

        /// <summary>
        /// The count must cover both values GetItemViewType can return (0 and 1), so that header
        /// rows and photo rows are never recycled into each other.
        /// </summary>
        public override int ViewTypeCount { get => 2; }

        public override int GetItemViewType(int position)
        {
            // Header items are the title-only MediaRow entries that the renderer inserts before
            // each group.
            return GetItem(position).Title != null ? 1 : 0;
        }

        private void SetImageSize(View v, int layoutId, int rowWidth, int positionInRow)
        {
            // The margin is subtracted twice because only the first two of the three cells get an
            // end margin. For example, with rowWidth 1080 and a 5 px margin, gridSize is (1080 -
            // 10) / 3 = 356 after integer division, and the cell is square.
            int margin = (int)AndroidUtils.ConvertDpToPx(_context, 2);
            int gridSize = (rowWidth - 2 * margin) / 3;
            int height = gridSize;
            var photoView = v.FindViewById<PhotoView>(layoutId);
            photoView.LayoutParameters = new LinearLayout.LayoutParams(gridSize, height)
            {
                MarginStart = 0,
                MarginEnd = positionInRow == 2 ? 0 : margin,
                BottomMargin = margin / 2,
                TopMargin = margin / 2
            };
            // Removing before adding means a view bound again keeps one handler, so a single tap
            // raises PhotoTapped once.
            photoView.PhotoTapped -= Pv_PhotoTapped;
            photoView.PhotoTapped += Pv_PhotoTapped;
        }

        private void Pv_PhotoTapped(object sender, global::Lorvevo.GestureRecognizers.TapLongTapCommandArgs e)
        {
            // Subscribers receive this adapter as sender rather than the individual PhotoView,
            // with the tap arguments passed through unchanged.
            PhotoTapped?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Handlers are detached before Clean so that a cleaned view cannot raise taps into
                // this adapter. Exceptions are logged, so base.Dispose below still runs.
                if (_allViews != null)
                {
                    foreach (GalleryRow gr in _allViews)
                    {
                        if (gr != null)
                        {
                            gr.PhotoView1.PhotoTapped -= Pv_PhotoTapped;
                            gr.PhotoView1.Clean();
                            gr.PhotoView2.PhotoTapped -= Pv_PhotoTapped;
                            gr.PhotoView2.Clean();
                            gr.PhotoView3.PhotoTapped -= Pv_PhotoTapped;
                            gr.PhotoView3.Clean();
                        }
                    }
                    _allViews.Clear();
                }

                WeakReferenceMessenger.Default.Unregister<SyncEventMessage>(this);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("GalleryAdapter.Dispose", ex);
            }

            base.Dispose(disposing);
        }
    }
}
