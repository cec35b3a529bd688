using System;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Defines the EventArgs-class for battery events.
    /// </summary>
    internal sealed class BatteryEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the values as passed in; no range check is made on the percentage here.
        /// </summary>
        private byte _chargingPercentage;
        private bool _isCharging;

        /// <summary>
        /// The instance is fixed once built, since both values are only set here and read through
        /// getters.
        /// </summary>
        public BatteryEventArgs(byte chargingPercentage, bool isCharging)
        {
            this._chargingPercentage = chargingPercentage;
            this._isCharging = isCharging;
        }

        /// <summary>
        /// Provides the charging percentage.
        /// </summary>
        public byte ChargingPercentage
        {
            get
            {
                return this._chargingPercentage;
            }
        }

        /// <summary>
        /// Provides a boolean that indicates whether the battery is charging.
        /// </summary>
        public bool Charging
        {
            get
            {
                return this._isCharging;
            }
        }
    }
}
