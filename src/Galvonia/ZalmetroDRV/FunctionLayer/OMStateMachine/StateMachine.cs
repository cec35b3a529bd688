/*
 * Attaches a per-device state context to each classic device the device repository reports, and
 * lets outside subscribers define that device's states. On NewDevice a classic device gets an
 * OMDeviceAppContextImpl in its Tag, built with BuildInitialState as a callback. On DeviceRemoved
 * that context is disposed and the Tag cleared. BuildInitialState picks the build event that
 * matches the device type and lets its handlers fill a fresh DeviceDataRepository. It then stores
 * that repository in the context's Tag and returns its PowerOn state as the initial state.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using System.Windows.Forms;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.State.GenericStateMachine;
using NLog;

namespace GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine
{
    internal class StateMachine
    {
        #region Events declarations

        /// <summary>
        /// Carries one device to the build handlers together with a repository created per
        /// instance, so every raise of a build event starts with no states, no PowerOn and no data.
        /// </summary>
        public class BuildStateMachineEventArgs<STATE_TYPE, DEVICE_TYPE> : EventArgs
            where STATE_TYPE : IOMState
            where DEVICE_TYPE : IDevice
        {
            private DEVICE_TYPE _device;
            private IDeviceDataRepository _deviceData = new DeviceDataRepository();

            internal BuildStateMachineEventArgs(DEVICE_TYPE device)
            {
                _device = device;
            }

            public DEVICE_TYPE Device
            {
                get { return _device; }
            }

            public IDeviceDataRepository DeviceData
            {
                get { return _deviceData; }
            }
        }

        public delegate void BuildStateMachineEventHandler<STATE_TYPE, DEVICE_TYPE>(object sender, BuildStateMachineEventArgs<STATE_TYPE, DEVICE_TYPE> e)
            where STATE_TYPE : IOMState
            where DEVICE_TYPE : IDevice;

        #endregion

        #region DevicedataRepository

        /// <summary>
        /// A plain holder that a build handler fills: the named states, the initial PowerOn state
        /// and free-form context data. It only exposes its collections, so handlers add states and
        /// data straight into them.
        /// </summary>
        private class DeviceDataRepository : IDeviceDataRepository
        {
            #region Fields, private methods
            private IOMState _pwOnState;
            private IDictionary<string, IOMState> _states = new Dictionary<string, IOMState>();
            private Dictionary<string, object> _contextData = new Dictionary<string, object>();
            #endregion Fields

            #region Public interface
            public IDictionary<string, IOMState> States
            {
                get { return _states; }
            }

            public IOMState PowerOn
            {
                // Null until a handler assigns it; BuildInitialState returns this value unchanged,
                // so a handler that never sets it yields a null initial state.
                get { return _pwOnState; }
                set { _pwOnState = value; }
            }

            public IDictionary<string, object> Data
            {
                get { return _contextData; }
            }

            #endregion Public interface
        }
        #endregion Implementation of IDeviceDataRepository

        public event BuildStateMachineEventHandler<IOMState, IDon> BuildDonStateMachine;
        public event BuildStateMachineEventHandler<IOMState, IMax> BuildMaxStateMachine;
        public event BuildStateMachineEventHandler<IOMState, ILeo2> BuildLeo2StateMachine;
        public event BuildStateMachineEventHandler<IOMState, ILeo> BuildLeoStateMachine;
        public event BuildStateMachineEventHandler<IOMState, IOmt> BuildOmtStateMachine;

        #region Constructor
        private IDeviceRepository _devices = null;
        /// <summary>
        /// Only devices reported after these subscriptions get a context from this instance.
        /// </summary>
        internal StateMachine(IDeviceRepository devRepo)
        {
            _devices = devRepo;
            _devices.NewDevice += new EventHandler<DeviceEventArgs>(_devices_NewDevice);
            _devices.DeviceRemoved += new EventHandler<DeviceEventArgs>(_devices_DeviceRemoved);
        }
        void _devices_DeviceRemoved(object sender, DeviceEventArgs e)
        {
            // Only classic devices whose Tag holds an OMDeviceAppContextImpl are touched; any
            // other Tag value stays in place. Clearing the Tag after Dispose means a repeated
            // removal finds null and does not dispose the same context twice.
            if (e.Device is IClassicDevice && e.Device.Tag != null)
            {
                if (e.Device.Tag is OMDeviceAppContextImpl)
                {
                    ((OMDeviceAppContextImpl)e.Device.Tag).Dispose();
                    e.Device.Tag = null;
                }
            }
        }
        void _devices_NewDevice(object sender, DeviceEventArgs e)
        {
            _logger.Debug("StateMachineImpl._devices_NewDevice: new Device " + e.Device.ToString() + " detected.");
            // Create a StateMachine for every Device
            if (e.Device is IClassicDevice)
            {
                // The context gets BuildInitialState as a delegate, so the states come from this
                // class's build events. Non-classic devices get no context and keep their Tag.
                OMDeviceAppContextImpl appContext = new OMDeviceAppContextImpl(new BuildInitialStateDelegate(BuildInitialState),(IClassicDevice)e.Device);
                e.Device.Tag = appContext;
            }
        }
        #endregion Constructor

        /// <summary>
        /// Returns null when no handler is attached to the device's build event or its type is not
        /// handled here. With several handlers on one event, all of them fill the same repository,
        /// so the last PowerOn assignment wins.
        /// </summary>
        private IOMState BuildInitialState(IDevice device, IStateContext context)
        {
            switch (device.DeviceType)
            {
                // Traced for a MAX device with a handler attached: the device is cast to IMax and
                // the handler fills eventArgs.DeviceData. context.Tag then points to that
                // repository, and its PowerOn is returned. Without a handler, context.Tag is left
                // unchanged and null is returned.
                case GALVONIADeviceType.MAX:
                    if (BuildMaxStateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, IMax> eventArgs = new BuildStateMachineEventArgs<IOMState, IMax>((IMax)device);
                        BuildMaxStateMachine(this,eventArgs);
                        // Storing the repository in the context makes the full state dictionary
                        // and data reachable from it, not just the initial state.
                        context.Tag = eventArgs.DeviceData;
                        return eventArgs.DeviceData.PowerOn;
                    }
                    return null;
                case GALVONIADeviceType.DON:
                    if (BuildDonStateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, IDon> eventArgs = new BuildStateMachineEventArgs<IOMState, IDon>((IDon)device);
                        BuildDonStateMachine(this, eventArgs);
                        context.Tag = eventArgs.DeviceData;
                        return eventArgs.DeviceData.PowerOn;
                    }
                    return null;
                case GALVONIADeviceType.LEO:
                    if (BuildLeoStateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, ILeo> eventArgs = new BuildStateMachineEventArgs<IOMState, ILeo>((ILeo)device);
                        BuildLeoStateMachine(this, eventArgs);
                        context.Tag = eventArgs.DeviceData;
                        return eventArgs.DeviceData.PowerOn;
                    }
                    return null;
                case GALVONIADeviceType.LEO_2:
                    if (BuildLeo2StateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, ILeo2> eventArgs = new BuildStateMachineEventArgs<IOMState, ILeo2>((ILeo2)device);
                        BuildLeo2StateMachine(this, eventArgs);
                        context.Tag = eventArgs.DeviceData;
                        return eventArgs.DeviceData.PowerOn;
                    }
                    return null;
                case GALVONIADeviceType.OMT:
                    if (BuildOmtStateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, IOmt> eventArgs = new BuildStateMachineEventArgs<IOMState, IOmt>((IOmt)device);
                        BuildOmtStateMachine(this, eventArgs);
                        context.Tag = eventArgs.DeviceData;
                        return eventArgs.DeviceData.PowerOn;
                    }
                    return null;
                // HERMES and SOL fall through to a silent null; OM_RF_PRINTER also yields null but
                // is logged.
                case GALVONIADeviceType.HERMES: //Hermes devices need not to be handled by this StateMachine
                case GALVONIADeviceType.SOL:
                    return null;
                case GALVONIADeviceType.OM_RF_PRINTER:
                    _logger.Debug("ClassicStateMachine: No handling for " + device.DeviceType + " devices within this interface supported!");
                    return null;
                // Any other type yields null if DeviceFactory reports it as a network device;
                // otherwise the call throws NotImplementedException naming the type.
                default:
                    if (DeviceFactory.IsOMNetworkDevice(device.DeviceType))
                        return null;
                    else
                    {
                        String ex = "No handling for " + device.DeviceType + " devices implemented.";
                        throw new NotImplementedException(ex);
                    }
            }
        }

        #region Logging
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.FunctionLayer.StateMachineImpl");
        #endregion

    }
}
