using Android.Views;
using Android.Widget;
using System;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Maui.Droid
{
    public abstract partial class SwipablePhotosAdapter<T>
    {
        /// <summary>
        /// In pixels, measured from the Down position rather than from the previous Move.
        /// </summary>
        private const float TOUCH_SLOP = 20;

        // Les cellules relisent leur état (sur le cloud, exclu de la sauvegarde...)
        public void SoftRefresh()
        {
            NotifyDataSetChanged();
        }

        // Appui long sur une photo (passage en sélection multiple) ; un déplacement l'annule. Le toucher continue vers la liste.
        public bool ProcessTouch(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    // No long tap starts while the list is scrolling.
                    _tapping = !_isScrolling;
                    // Remembers whether selection mode was on when the finger went down.
                    _multiEnabledOnTouchDown = _multiSelectOn;
                    _lastDragPosition = new Point(e.GetX(), e.GetY());
                    var photoView = GetTouchedView(e.GetX(), e.GetY());
                    if (_tapping && photoView != null)
                        _ = AwaitLongTap(photoView);
                    break;
                case MotionEventActions.Move:
                    // The distance is from the Down point stored in _lastDragPosition, which Move
                    // never updates.
                    if (Math.Abs(e.GetX() - _lastDragPosition.X) > TOUCH_SLOP || Math.Abs(e.GetY() - _lastDragPosition.Y) > TOUCH_SLOP)
                    {
                        _tapping = false;
                        _ctsLongTap?.Cancel();
                    }
                    break;
                // Up, Cancel and every other action end the gesture and drop any pending long tap.
                default:
                    _tapping = false;
                    _ctsLongTap?.Cancel();
                    break;
            }

            // Never consumes the event, so the list still receives it and can scroll.
            return false;
        }
    }
}
