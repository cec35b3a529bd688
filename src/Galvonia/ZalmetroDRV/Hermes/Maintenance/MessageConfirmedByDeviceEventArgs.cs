/*
 * Event data identifying, by its 16-bit ID, a message the device has confirmed. The ID is set once
 * in the constructor and read-only afterwards.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Maintenance
{
    internal class MessageConfirmedByDeviceEventArgs : EventArgs
    {
        #region Properties
        public UInt16 Id
        {
            get { return this.id; }
        }
        #endregion

        #region Attributes

        private UInt16 id = 0;
        #endregion
        
        internal MessageConfirmedByDeviceEventArgs(UInt16 id)
        {
            this.id = id;
        }
    }
}
