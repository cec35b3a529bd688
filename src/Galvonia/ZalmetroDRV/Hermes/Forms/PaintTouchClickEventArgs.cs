using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /// <summary>
    /// Detta är en eventargs-klass för TouchClick-eventet i touchscrollinkomponenten.
    /// </summary>
    class PaintTouchClickEventArgs : EventArgs
    {
        /// <summary>
        /// Id of the touched rectangle, as reported in the click event.
        /// </summary>
        private int _rectID = 0;

        /// <summary>
        /// Konstruerare till paintTouchClickEventArgs-klassen.
        /// </summary>
        /// <param name="rectID">Id t rektangeln som har blivit klickas på.</param>
        internal PaintTouchClickEventArgs(int rectID)
        {
            _rectID = rectID;
        }

        /// <summary>
        /// Ger RectID från detta event.
        /// </summary>
        public int RectID
        {
            get
            {
                return _rectID;
            }
        }
    }
}
