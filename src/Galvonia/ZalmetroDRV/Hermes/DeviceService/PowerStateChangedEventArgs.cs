using System;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Defines the EventArgs-class for powerstate-changed events.
    /// </summary>
    public class PowerStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the power state cast straight from the device byte, so it can hold values that are
        /// not named in the enum.
        /// </summary>
        private PowerState _powerState;
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="powerState">The new powerstate.</param>
        public PowerStateChangedEventArgs(PowerState powerState)
        {
            this._powerState = powerState;
        }

        /// <summary>
        /// Get the new powerstate.
        /// </summary>
        public PowerState PowerState
        {
            get
            {
                return this._powerState;
            }
        }
    }
}
