/*
 * Base adapter for list rows of photos that react to touch, kept abstract so subclasses supply the
 * concrete rows. Every row view is collected in _allViews so that a touch point can be mapped back
 * to the row and then the photo under it. A long tap is recognised by waiting 500 ms and firing
 * only if that wait was not cancelled by a newer touch or by scrolling; SetScrolling is the hook
 * the list uses to report scroll state.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace Lorvevo.Maui.Droid
{
    /// <summary>
    /// Classe de base pour les views de liste répétée "Swipables".
    /// </summary>
    public abstract partial class SwipablePhotosAdapter<T> : ArrayAdapter<T>
    {

        /// <summary>
        /// Row views searched by GetTouchedView; a row missing from this list can never be found
        /// from a touch point.
        /// </summary>
        protected List<ISwipableRowView> _allViews;
        protected bool _multiSelectOn;

        private bool _isScrolling;
        private bool _tapping;
        private bool _swiping;
        private bool _isSelecting;
        private bool _multiEnabledOnTouchDown;

        private Point _lastDragPosition;
        private CancellationTokenSource _ctsLongTap;

        public SwipablePhotosAdapter(Context context, int resourceId, List<T> items)
            : base(context, resourceId, items)
        {
            _allViews = new List<ISwipableRowView>();
        }

        /// <summary>
        /// Called by the owner of the list when scrolling starts or stops.
        /// </summary>
        public void SetScrolling(bool isScrolling)
        {
            _isScrolling = isScrolling;

            // Starting a scroll cancels any tap in progress and the pending long tap, so a drag is
            // not read as a press.
            if (_isScrolling)
            {
                _tapping = false;
                _ctsLongTap?.Cancel();
            }
        }

        // Important pour retrouver la cellule touchée (x,y)
        private ISwipablePhotoView GetTouchedView(float x, float y)
        {

            ISwipableRowView swipableRow = null;
            foreach (var rowView in _allViews)
            {
                // Strict comparisons: a point exactly on a row's edge matches no row. x and y must
                // be in the same coordinate space as the rows' Left, Top, Right and Bottom, which
                // are relative to their parent.
                if (x > ((Android.Views.View)rowView).Left && x < ((Android.Views.View)rowView).Right && y > ((Android.Views.View)rowView).Top && y < ((Android.Views.View)rowView).Bottom)
                {
                    swipableRow = rowView;
                    break;
                }
            }

            if (swipableRow == null)
                return null;

            ISwipablePhotoView touchedView = null;
            // Photos are matched on x alone, so a row is treated as a single horizontal strip; the
            // first photo whose horizontal span contains x wins, and null is returned if none
            // does.
            foreach (var survItemView in swipableRow.GetPhotoViews()) // => voir redéfinition dans classe fille
            {
                if (x > ((Android.Views.View)survItemView).Left && x < ((Android.Views.View)survItemView).Right)
                {
                    touchedView = survItemView;
                    break;
                }
            }

            return touchedView;
        }
        
        /// <summary>
        /// Each call cancels the previous wait and starts a fresh token, so only the most recent
        /// call can fire LongTap.
        /// </summary>
        private async Task AwaitLongTap(ISwipablePhotoView photoView)
        {
            _ctsLongTap?.Cancel();
            _ctsLongTap = new CancellationTokenSource();
            CancellationToken ct = _ctsLongTap.Token;

            // Task.Delay is not given the token, so the full 500 ms always elapses; cancellation
            // is only checked afterwards.
            await Task.Delay(500);

            // photoView may be null (no photo under the touch), in which case nothing happens.
            if (!ct.IsCancellationRequested)
            {
                photoView?.LongTap();
            }
        }
    }

}
