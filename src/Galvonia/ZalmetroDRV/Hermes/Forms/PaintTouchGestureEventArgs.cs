using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /// <summary>
    /// A gesture on a paint-and-touch widget, with the count the device reports beside it.
    /// </summary>
    class PaintTouchGestureEventArgs : PaintTouchClickEventArgs
    {
        private GestureType _gestureType;

        internal PaintTouchGestureEventArgs(int rectID, GestureType gestureType)
            : base(rectID)
        {
            _gestureType = gestureType;
        }

        public GestureType GestureType
        {
            get
            {
                return _gestureType;
            }
        }
    }
}
