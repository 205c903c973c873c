/*
 * The argument passed to the attached command, holding the originating sender and whether the
 * gesture was a long tap, both fixed at construction.
 */
using System;

namespace Lorvevo.GestureRecognizers
{
    public class TapLongTapCommandArgs : EventArgs
    {
        public object Sender { get; private set; }
        public bool LongTap { get; private set; }

        public TapLongTapCommandArgs(object sender, bool longTap)
        {
            Sender = sender;
            LongTap = longTap;
        }
    }
}
