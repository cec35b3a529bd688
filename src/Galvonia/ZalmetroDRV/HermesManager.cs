/*
 * Relays device events to the driver's users. The manager subscribes to the repository's NewDevice
 * event, and for each new HermesDevice it hooks that device's power-on and error events. It
 * re-raises them as DevicePowerOn, carrying the device and its connection type, and as
 * ErrorProvider. Devices of any other type are ignored.
 */
using System;
using System.Text;
using GALVONIA.ZalmetroDRV.Hermes;
using NLog;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV
{
    public class HermesManager
    {
        private GALVONIA.ZalmetroDRV.Devices.IDeviceRepository _devRepo = null;

        /// <summary>
        /// The subscription is made at construction, so only devices reported through NewDevice
        /// after this point get hooked. A null repository throws here.
        /// </summary>
        internal HermesManager(GALVONIA.ZalmetroDRV.Devices.IDeviceRepository devRepo)
        {
            _devRepo = devRepo;

            _devRepo.NewDevice += new EventHandler<GALVONIA.ZalmetroDRV.Devices.DeviceEventArgs>(_devRepo_NewDevice);
        }

        void _devRepo_NewDevice(object sender, GALVONIA.ZalmetroDRV.Devices.DeviceEventArgs e)
        {
            _logger.Debug("HermesManager._devRepo_NewDevice - dev=" + e.Device.ToString());

            if (e.Device is Devices.Hermes.HermesDevice)
            {
                Devices.Hermes.HermesDevice device = (Devices.Hermes.HermesDevice)e.Device;

                device.ReceivedPowerOn += new EventHandler(device_ReceivedPowerOn);
                device.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(device_ErrorProvider);
            }
        }

        /// <summary>
        /// The original sender, the device, is passed on unchanged rather than replaced by the
        /// manager.
        /// </summary>
        void device_ErrorProvider(object sender, ErrorProviderEventArgs e)
        {
            if (ErrorProvider != null)
                ErrorProvider(sender, e);
        }

        /// <summary>
        /// The sender cast holds because this handler is only attached to HermesDevice instances.
        /// The event args are only built when someone is subscribed, and the manager is the sender.
        /// </summary>
        void device_ReceivedPowerOn(object sender, EventArgs e)
        {
            if (DevicePowerOn != null)
            {
                Devices.Hermes.HermesDevice device = (Devices.Hermes.HermesDevice)sender;
                PowerOnEventArgs args = new PowerOnEventArgs(device, device.ConnectionType);
                DevicePowerOn(this, args);
            }
        }

        #region EventHandlers and EventArgs

        // PowerOn event
        public class PowerOnEventArgs : EventArgs
        {
            private readonly ConnectionType _connType;
            public ConnectionType ConnectionType
            {
                get
                {
                    return _connType;
                }
            }

            private IHermesDevice _device;
            internal PowerOnEventArgs(IHermesDevice device, ConnectionType connType)
            {
                _device = device;
                _connType = connType;
            }
            public IHermesDevice Device
            {
                get { return _device; }
            }


            /// <summary>
            /// Produces text such as "&lt;full type name&gt; - ConnectionType=IP;
            /// Device={&lt;device text&gt;}". It relies on Device being non-null.
            /// </summary>
            public override string ToString()
            {
                StringBuilder b = new StringBuilder();

                b.Append(base.ToString());
                b.Append(" - ConnectionType=");
                b.Append(ConnectionType.ToString());
                b.Append("; Device={");
                b.Append(Device.ToString());
                b.Append('}');

                return b.ToString();
            }
        }

        public enum ConnectionType
        {
            RADIO,
            IP,
        }

        public event EventHandler<PowerOnEventArgs> DevicePowerOn;

        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.Hermes.HermesManager");

        internal event EventHandler<ErrorProviderEventArgs> ErrorProvider;
        #endregion
    }
}
