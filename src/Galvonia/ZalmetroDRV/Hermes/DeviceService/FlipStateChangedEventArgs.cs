using System;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Defines the EventArgs-class for flipstatechanged events.
    /// </summary>
    internal class FlipStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the flip state cast straight from the device byte, so it can hold values that are
        /// not named in the enum.
        /// </summary>
        private FlipState _flipState;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="flipState">The new flipstate.</param>
        public FlipStateChangedEventArgs(FlipState flipState)
        {
            this._flipState = flipState;
        }
        /// <summary>
        /// Get the new flipstate.
        /// </summary>
        public FlipState FlipState
        {
            get
            {
                return this._flipState;
            }
        }
    }
}
