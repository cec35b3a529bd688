using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using NLog;





namespace GALVONIA.ZalmetroDRV.Devices
{
    /// <summary>
    /// Implementation of IDevice.
    /// </summary>
    internal abstract class DeviceImpl : IDevice
    {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.ZalmetroDRV.OMDeviceManagement.DeviceImpl");

        protected GALVONIADeviceType _deviceType;

        #region IDevice Members

        public abstract bool Transmit();

        private GALVONIA.ZalmetroDRV.OMCmdSequences.ICommands _commands = null;

        private int _serialNumber = 0;
        private System.Version _version = null;
        private object _tag = null;


        /// <summary>
        /// This internal setter lets the owning code install the command set. Commands returns null
        /// until it is assigned.
        /// </summary>
        internal GALVONIA.ZalmetroDRV.OMCmdSequences.ICommands CommandsInterface
        {
            get
            {
                return _commands;
            }
            set
            {
                _commands = value;
            }
        }


        public GALVONIA.ZalmetroDRV.OMCmdSequences.ICommands Commands
        {
            get
            {
                return _commands;
            }
        }


        public GALVONIADeviceType DeviceType
        {
            get
            {
                return _deviceType;
            }
        }


        public int SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }


        /// <summary>
        /// Gets the devices version.
        /// </summary>
        public Version Version
        {
            get
            {
                return _version;
            }
        }

        /// <summary>
        /// Tag is an optional data that can be used by the users of this interface.
        /// </summary>
        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        /// <summary>
        /// This function is not visible to users of this interface.
        /// </summary>
        protected void SetVersion(Version version)
        {
            _version = version;
        }



        #endregion


        // constructor to be called from derived classes
        internal DeviceImpl(GALVONIADeviceType devType, int serialNumber)
        {
            _deviceType = devType;
            _serialNumber = serialNumber;
        }


        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Adds the serial number and type, which makes log lines per device easy to tell
            // apart.
            return base.ToString() + "; SNR=" + this.SerialNumber + "; Type=" + this.DeviceType;
        }
    }



}
