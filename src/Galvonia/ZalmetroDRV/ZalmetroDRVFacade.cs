/*
 * Acts as the driver's entry point and manages the life of its communication stack. Open validates
 * the configuration, hands it to ProtocolFactory, builds the links through Builder and wires their
 * events into the facade's own events. It then creates the device repository and network, or
 * reuses them on a later Open, builds the state machine and the classic and Hermes managers, and
 * finally starts any startable link. Close reverses this: it detaches the links from the
 * repository, disposes them, disposes the classic manager, removes listed device types and
 * disposes the input context. Dispose additionally disposes the network. The most recently
 * constructed facade is published in the static Instance field.
 */
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils.Hermes;
using System;
using NLog;
using GALVONIA.ZalmetroDRV.CMC.Service;
using GALVONIA.ZalmetroDRV.CMC.Service.Proxy;
using Microsoft.Win32;

namespace GALVONIA.ZalmetroDRV
{
    internal class ZalmetroDRVFacade : IDisposable
    {
        
        #region Static

        private static Logger _logger;
        internal static ZalmetroDRVFacade Instance; // The Singleton

        /// <summary>
        /// Runs once, on first use of the type, so the version is logged once per process whatever
        /// the number of instances.
        /// </summary>
        static ZalmetroDRVFacade()
        {
            _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.ZalmetroDRVFacade");
            Instance = null;

            LogVersion();
        }

        /// <summary>
        /// Levels are tried from Fatal down to Trace, and the first one that is enabled is used.
        /// For example, with a minimum level of Info, Fatal is already enabled, so the message is
        /// written at Fatal. If every level is off, nothing is logged.
        /// </summary>
        private static void LogVersion()
        {
            var logLevels = new LogLevel[] {
                LogLevel.Fatal,
                LogLevel.Error,
                LogLevel.Warn,
                LogLevel.Info,
                LogLevel.Debug,
                LogLevel.Trace
            };

            // Log with the highest enabled level
            foreach (var logLevel in logLevels)
            {
                if (_logger.IsEnabled(logLevel))
                {
                    _logger.Log(logLevel, ".Net driver loaded. Version: " + Versions.DriverVersion);
                    break;
                }
            }
        }

        #endregion Static

        /// <summary>
        /// Each new facade overwrites Instance, so static callers such as NewRs232Device always
        /// reach the newest one.
        /// </summary>
        public ZalmetroDRVFacade()
        {
            Instance = this;
        }

        #region Events

        internal event EventHandler Rs232DeviceChanged;

        /// <summary>
        /// Does nothing when no facade exists or nobody is subscribed. The sender is the current
        /// Instance.
        /// </summary>
        internal static void NewRs232Device()
        {
            if (Instance != null && Instance.Rs232DeviceChanged != null)
            {
                Instance.Rs232DeviceChanged(Instance, EventArgs.Empty);
            }
        }

        public event EventHandler<ErrorProviderEventArgs> ErrorProvider;

        public event EventHandler Connected;

        public event ConnectingEventHandler ConnectingStateChanged;

        #endregion Events

        #region Destructor

        /// <summary>
        /// The finalizer releases nothing, since the links and managers may already be finalized
        /// on the finalizer thread if the facade is never disposed.
        /// </summary>
        ~ZalmetroDRVFacade()
        {
            Dispose(false);
        }

        #endregion Destructor

        #region Open new Connection

        /// <summary>
        /// Only ComPort is set here; every other setting keeps the OMConfig defaults.
        /// </summary>
        public void Open(string rs232Port)
        {
            OMConfig configuration = new OMConfig();
            configuration.ComPort = rs232Port;
            Open(configuration);
        }

        // Opens a new processing device
        public void Open(OMConfig configuration)
        {
            // Close sets both links back to null, so a facade can be opened again after Close.
            if (_hermesComm != null || _omComm != null)
            {
                throw new Exception("The ZalmetroDRVFacade is already initialized and opened. Call close before opening again.");
            }

            // A fresh input context is created for each Open and shared by the links and the
            // repository. InitConfiguration runs before the try, so an invalid configuration
            // throws straight to the caller, without Close and without ErrorProvider.
            _inputContext = new InputDataSynchronizationContext();
            _inputContext.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(OnInternalErrorProvider);

            InitConfiguration(configuration);
            _logger.Debug("ZalmetroDRVFacade.Open - Creating a connection");

            try
            {
                Builder.BuildComm(configuration, out _omComm, out _hermesComm, _inputContext);

                if (_omComm != null)
                {
                    // Connected and ConnectingStateChanged are only re-raised from the OM link. In
                    // Ethernet-only mode, where _omComm is null, the facade never raises them.
                    _omComm.Connected += new EventHandler(_zalmetroFunc_Connected);
                    _omComm.ConnectingStateChanged += new ConnectingEventHandler(_zalmetroFunc_ConnectingStateChanged);
                    _omComm.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(OnInternalErrorProvider);
                }

                // On reopen the repository and network are kept, and only their link references
                // and input context are swapped, so devices still listed survive a Close/Open cycle.
                if (_devices == null)
                {
                    // On the first Open the repository is built from a new device factory and the
                    // current links, and the network is layered on top of it.
                    _devices = new GALVONIA.ZalmetroDRV.Devices.DeviceRepository(new GALVONIA.ZalmetroDRV.Devices.DeviceFactory(), _omComm, _hermesComm, _inputContext);
                    _network = new GALVONIA.ZalmetroDRV.Devices.Network.GalvoniaNetwork(_devices);
                }
                else if (_devices is GALVONIA.ZalmetroDRV.Devices.DeviceRepository)
                {
                    GALVONIA.ZalmetroDRV.Devices.DeviceRepository devs = (GALVONIA.ZalmetroDRV.Devices.DeviceRepository)_devices;
                    devs.Comm = _omComm;
                    devs.HermesComm = _hermesComm;
                    devs.InputContext = _inputContext;
                }

                // The state machine and both managers are replaced on every Open and are bound to
                // the same repository, which may be a reused one.
                _stateMachine = new GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.StateMachine(_devices);
                
                // The same encoding provider instance is shared by the classic manager and its
                // device factory.
                GALVONIA.ZalmetroDRV.Classic.ClassicManager.DefaultEncodingProvider encodingProvider = new GALVONIA.ZalmetroDRV.Classic.ClassicManager.DefaultEncodingProvider();
                _classicManager = new GALVONIA.ZalmetroDRV.Classic.ClassicManager(encodingProvider, _devices, new GALVONIA.ZalmetroDRV.Classic.ClassicManager.DefaultDeviceFactory(encodingProvider));

                _hermesManager = new HermesManager(_devices);
                _hermesManager.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(OnInternalErrorProvider);

                // The links are started only after the repository, the managers and all event
                // handlers are in place.
                if (_omComm != null)
                {
                    //Since teleprocessors supports MF 3000 and earlier on radio transmission we must proxy all traffic to CMC aware classes even the 
                    //once used internally. 
                    if (_omComm is IStartable)
                    {
                        ((IStartable)_omComm).Start();
                    }
                }

                if (_hermesComm != null)
                {
                    //Hermes communication fully supports the CMC and will therefore enable any traffic sent or received to be observable on our end.
                    if (_hermesComm is IStartable)
                    {
                        ((IStartable)_hermesComm).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised after the try starts close the partly built links and are reported
                // through the event; with no subscriber they are rethrown.
                Close();
                // Close has already run at this point, so a subscriber sees the facade closed and
                // may call Open again.
                if (ErrorProvider != null)
                {
                    ErrorProvider(this, new ErrorProviderEventArgs(ex));
                }
                else
                {
                    throw;
                }
            }
        }

        // Prepares ProtocolFactory
        internal static void InitConfiguration(OMConfig configuration)
        {
            // Check config
            string cause = "";
            if (!configuration.IsValid(out cause))
            {
                throw new Exception("Invalid configuration. Cause: " + cause);
            }

            // Prepares Protocol-Factory for COM-Port-Creation
            ProtocolFactory.Configuration = configuration;
            
        }

        /// <summary>
        /// Every internal error is logged at Fatal and then forwarded with its original sender, not
        /// the facade.
        /// </summary>
        private void OnInternalErrorProvider(object sender, ErrorProviderEventArgs e)
        {
            _logger.Fatal("ZalmetroDRVFacade.OnInternalErrorProvider: " + e.ErrorMessage);

            if (ErrorProvider != null)
            {
                ErrorProvider(sender, e);
            }
        }

        /// <summary>
        /// The event is re-raised with the facade as sender, keeping the original EventArgs.
        /// </summary>
        private void _zalmetroFunc_Connected(object sender, EventArgs e)
        {
            _logger.Info("ZalmetroDRVFacade._zalmetroFunc_Connected: Connection established");

            if (Connected != null)
            {
                Connected(this, e);
            }
        }

        private void _zalmetroFunc_ConnectingStateChanged(object sender, ConnectingEventArgs e)
        {
            if (ConnectingStateChanged != null)
            {
                ConnectingStateChanged(this, e);
            }
        }

        #endregion Open new Connection

        #region Vars

        /// <summary>
        /// _devices and _network are kept across Close and Open. The links, the input context, the
        /// state machine and the managers are replaced on each Open.
        /// </summary>
        private IInputDataSynchronizationContext _inputContext;

        private IHermesComm _hermesComm = null;
        private IOMComm _omComm = null;
        private GALVONIA.ZalmetroDRV.Devices.IDeviceRepository _devices = null;
        private GALVONIA.ZalmetroDRV.Devices.Network.IGalvoniaNetwork _network = null;
        private GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.StateMachine _stateMachine = null;
        private GALVONIA.ZalmetroDRV.Classic.ClassicManager _classicManager = null;
        private HermesManager _hermesManager = null;

        #endregion Vars

        #region Properties

        /// <summary>
        /// Returns active Devices
        /// </summary>
        internal GALVONIA.ZalmetroDRV.Devices.IDeviceRepository Devices
        {
            get { return _devices; }
        }

        /// <summary>
        /// Returns the Network Manager.
        /// </summary>
        public GALVONIA.ZalmetroDRV.Devices.Network.IGalvoniaNetwork Network
        {
            get { return _network; }
        }

        internal GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.StateMachine ClassicStateMachine
        {
            get { return _stateMachine; }
        }

        /// <summary>
        /// Returns the Classic Manager.
        /// </summary>
        public GALVONIA.ZalmetroDRV.Classic.ClassicManager Classic
        {
            get { return _classicManager; }
        }

        public HermesManager Hermes
        {
            get { return _hermesManager; }
        }

        #endregion Properties

        #region Close

        // Closes active COM-Ports
        public void Close()
        {
            if (_omComm != null)
            {
                if ( _devices is GALVONIA.ZalmetroDRV.Devices.DeviceRepository)
                {
                    ((GALVONIA.ZalmetroDRV.Devices.DeviceRepository)_devices).Comm = null;
                }

                if (_omComm is IDisposable)
                {
                    ((IDisposable)_omComm).Dispose();    
                }

                _omComm.Connected -= new EventHandler(_zalmetroFunc_Connected);
                _omComm.ConnectingStateChanged -= new ConnectingEventHandler(_zalmetroFunc_ConnectingStateChanged);
                _omComm.ErrorProvider -= new EventHandler<ErrorProviderEventArgs>(OnInternalErrorProvider);

                _omComm = null;
            }

            // The Hermes link is disposed directly and nulled, which together with the null
            // _omComm lets Open pass its guard.
            if (_hermesComm != null)
            {
                if (_devices is GALVONIA.ZalmetroDRV.Devices.DeviceRepository)
                {
                    ((GALVONIA.ZalmetroDRV.Devices.DeviceRepository)_devices).HermesComm = null;
                }
                _hermesComm.Dispose();
                _hermesComm = null;
            }

            if (_classicManager != null)
            {
                _classicManager.Dispose();
            }

            // The device types are removed in three groups, in order. default(GALVONIADeviceType)
            // is the enum's zero value. Devices of types not listed stay in the repository.
            if (_devices != null)
            {
                RemoveDevices(new GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType[6] 
                  { GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.DON, 
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.HERMES, 
                    default(GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType), 
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.LEO_2, 
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.MAX,
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.SOL});
                RemoveDevices(new GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType[2] 
                  { GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMB, 
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMB_SLAVE });
                RemoveDevices(new GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType[5] 
                  { GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMT, 
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMT_BASE, 
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.ROUTER, 
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.ROUTER_LIGHT, 
                    GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.ROUTER_OMT});
            }

            if (_inputContext != null)
            {
                _inputContext.Dispose();
            }
        }

        /// <summary>
        /// Removes every device whose type is in types. The inner break removes each device at most
        /// once. Nothing is removed when the repository is not a DeviceRepository. For example,
        /// with [OMT, DON, MAX] and types {DON, MAX}: i=2 removes MAX, i=1 removes DON, and i=0
        /// keeps OMT.
        /// </summary>
        private void RemoveDevices(GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType[] types)
        {
            GALVONIA.ZalmetroDRV.Devices.DeviceRepository devices = _devices as GALVONIA.ZalmetroDRV.Devices.DeviceRepository;

            if (devices != null)
            {
                var deviceArray = devices.Devices;

                //We must iterate from devices.Count and down as we altered the array while remving the device
                for(int i = deviceArray.Count - 1; i > -1; i--)
                {
                    foreach (GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType type in types)
                    {
                        if (deviceArray[i].DeviceType == type)
                        {
                            //Must be done only when the ZALMETRO driver is closed as we remvoe devices from service aswell (will not be able to reconnect once done)
                            devices.RemoveDevice(deviceArray[i].SerialNumber);
                            break;
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The network is only disposed here, not in Close, which is why a Close and Open cycle
        /// keeps it. The finalizer is suppressed once cleanup has run.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _logger.Debug("ZalmetroDRVFacade.Dispose()");

            if (_network != null)
            {
                _network.Dispose();
            }

            Close();

            GC.SuppressFinalize(this);
        }

        #endregion Close

    }
}
