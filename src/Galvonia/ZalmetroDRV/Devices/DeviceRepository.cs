using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.OMCmdSequences;

namespace GALVONIA.ZalmetroDRV.Devices
{
    /// <summary>
    /// Holds a collection of references to all known devices.
    /// Ownership of devices: This object owns all devices.
    /// <b>Please note: Devices may modified only within the context of the thread on which they were created.<br/><br/>
    /// Changes caused by external telegrams are synchronized. They are only applyed when <see cref="InputDataSynchronizationContext.FinalizeProcessingInputData"/>
    /// is called. This is usually done by <see cref="Manager"/> when handling UIPost events.
    /// <br /><br />
    /// ⚠ This object disposes all devices it holds when it is disposed.
    /// </b>
    /// </summary>
    /// <remarks>
    /// The device repositories threading model is:<br />Devices can be added only on the thread on which the first device was added. 
    /// Calls of <see cref="AddNewDevice"/> from other threads will throw an <see cref="InvalidOperationException">invalid operation exception</see>.  
    /// </remarks>
    internal class DeviceRepository : IEditableDeviceRepository, IDisposable, IEnumerable<IDevice>
    {
        /// <summary>
        /// New device has just been added to repository.
        /// </summary>
        public event EventHandler<DeviceEventArgs> NewDevice;

        /// <summary>
        /// Device was removed from repository and is now disposed.
        /// After this event the device is no longer usable.
        /// </summary>
        /// <remarks>
        /// Listeners to this event may do some clean up for this device. Deletion of event handlers may be nessesary,
        /// since this device is no longer needed in the system. Since the device removal was allready caused by errenous communication,
        /// consistency of the device is no longer ensured anyway.
        /// </remarks>
        public event EventHandler<DeviceEventArgs> DeviceRemoved;

        bool _isConnected = false;
        IDeviceFactory _deviceFactory = null;        
        /// <summary>
        /// Thread the devices are added on. 
        /// </summary>
        System.Threading.Thread _modifyingThread = null;
        IInputDataSynchronizationContext _inputContext = null;
        IOMComm _comm = null;
        IHermesComm _hermesCommunication = null;

        Dictionary<int, IDevice> _devices = new Dictionary<int, IDevice>();

        internal DeviceRepository(IDeviceFactory deviceFactory, IOMComm omComm, IHermesComm hComm, IInputDataSynchronizationContext context)
        {
            _deviceFactory = deviceFactory;
            Comm = omComm;

            HermesComm = hComm;
            InputContext = context;
        }

        /// <summary>
        /// Set by the constructor; the facade hands a new context on each Open, as its Close disposed the old one.
        /// </summary>
        internal IInputDataSynchronizationContext InputContext
        {
            set
            {
                _inputContext = value;
                if (_inputContext != null)
                    _inputContext.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(_inputContext_ErrorProvider);
            }
        }
             
        /// <summary>
        /// Constructor for unit testing.
        /// </summary>
        internal DeviceRepository(IDeviceFactory deviceFactory, IOMComm omComm, IHermesComm hComm)
            : this(deviceFactory, omComm, hComm, new InputDataSynchronizationContext())
        {
        }

        /// <summary>
        /// Any error reported by the input context is rethrown, which stops processing on the
        /// context's thread.
        /// </summary>
        void _inputContext_ErrorProvider(object sender, ErrorProviderEventArgs e)
        {
            //No error tolerance at the moment. Pass exception up to form.  
            throw e.Exception;
        }

        void omComm_Connected(object sender, EventArgs e)
        {           
            _isConnected = true;
        }

        private void omComm_ConnectingStateChanged(object sender, ConnectingEventArgs e)
        { 
            //Does not any more disconnect for reconnection, if a reset was send.
        }

        /// <summary>
        /// Losing the OM link drops every non-Hermes device, and telegrams are ignored until
        /// Connected fires again.
        /// </summary>
        void _comm_ConnectionLost(object sender, EventArgs e)
        {
            _isConnected = false;
            ClearOMNetworkDevices();
        }

        private void ClearOMNetworkDevices()
        {

            // The array copy lets RemoveDevice change the dictionary while the loop runs;
            // enumerating _devices.Values directly would throw on the first removal.
            IDevice[] devices = new IDevice[_devices.Count];            
            _devices.Values.CopyTo(devices, 0);            
            for (int i = 0; i < devices.Length; i++)
            {
                IDevice d = devices[i];
                // Devices reached through the Hermes channel are kept, since only the OM link was
                // lost.
                if (!(d is IHermesDevice))
                    RemoveDevice(d.SerialNumber);
                 
            }
        }

        internal IDeviceFactory DeviceFactory
        {
            get { return _deviceFactory; }
        }

        public IOMComm Comm
        {
            get { return _comm; }
            internal set
            {
                // Handlers move from the old channel to the new one; assigning the same instance
                // again is skipped so handlers are not attached twice.
                if (_comm != value)
                {
                    if (_comm != null)
                    {
                        _comm.ReceivedTelegram -= new EventHandler<ReceivedTelegramEventArgs>(_input_ReceivedTelegram);
                        _comm.Connected -= omComm_Connected;
                        _comm.ConnectingStateChanged -= omComm_ConnectingStateChanged;
                        _comm.ConnectionLost -= _comm_ConnectionLost;
                    }
                    _comm = value;
                    if (_comm != null)
                    {
                        _comm.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(_input_ReceivedTelegram);
                        _comm.Connected += omComm_Connected;
                        _comm.ConnectingStateChanged += omComm_ConnectingStateChanged;
                        _comm.ConnectionLost += _comm_ConnectionLost;
                    }
                }
            }
        }

        public IHermesComm HermesComm
        {
            get { return _hermesCommunication; }
            internal set 
            {
                // Unlike Comm, reassigning the same instance is harmless here because the handler
                // is removed before it is added again.
                if (_hermesCommunication != null)
                    _hermesCommunication.Received -= _hermesCommunication_Received;
                _hermesCommunication = value; 
                if (_hermesCommunication != null)
                    _hermesCommunication.Received += _hermesCommunication_Received;
            
            }
        }

        void _hermesCommunication_Received(object sender, CommandBlocksReceivedEventArgs e)
        {
            // With a context, the blocks are posted and applied later on the context's processing
            // thread; without one they are handled on the receiving thread, which then becomes the
            // thread checked by VerifyThread.
            if (_inputContext != null)
                _inputContext.PostCommandBlocks(ReceivedCommandBlocks, e.SourceId, e.CommandBlocks);
            else
                ReceivedCommandBlocks(e.SourceId, e.CommandBlocks);
        }

        void ReceivedCommandBlocks(int sourceId, IEnumerable<RawCommandBlock> commandBlocks)
        {
            // Only unknown source ids are handled here; blocks for a device already in the
            // repository are not passed on by this method.
            IDevice device = this[sourceId];
            if (device == null)
            {

                SolDevice sol = new SolDevice(sourceId, HermesComm);
                sol.CommandsInterface = CommandSequenceBuilder.CreateCommandBuilder(sol);
                AddNewDevice(sol);
                // The device is added before its first blocks are handed over, so NewDevice
                // listeners can subscribe before those blocks are processed.
                sol.OnReceived(commandBlocks);
            }         
        }

        public IDevice this[int serialNumber]
        {
            get
            {
                if (_devices.ContainsKey(serialNumber))
                    return _devices[serialNumber];
                else
                    return null;
            }
        }


        internal Dictionary<int, IDevice>.KeyCollection DeviceSerialNumbers
        {
            get { return _devices.Keys; }
        }

        /// <summary>
        /// A fresh list is returned each time, so callers can change the repository while iterating
        /// the copy.
        /// </summary>
        internal List<IDevice> Devices
        {
            get
            {
                List<IDevice> devices = new List<IDevice>();
                foreach (IDevice d in _devices.Values)
                    devices.Add(d);
                return devices;
            }
        }

        internal void AddNewDevice(IDevice dev)
        {   
            // The first call fixes the modifying thread; later calls from any other thread throw
            // InvalidOperationException.
            VerifyThread();

            // Serial numbers are unique keys; adding a second device with the same number throws.
            if (_devices.ContainsKey(dev.SerialNumber))
                throw new Exception("Device " + dev.SerialNumber + " is already in _devices!");

            _devices.Add(dev.SerialNumber, dev);

            // Network devices get a back reference so they can reach the repository that owns
            // them.
            NetworkDevice nd = dev as NetworkDevice;
            if (nd != null)
                nd.DevRepo = this;

            if (NewDevice != null)
                NewDevice(this, new DeviceEventArgs(dev));
        }


        private void VerifyThread()
        {
            // Registration happens lazily on the first add, not in the constructor.
            if (_modifyingThread == null)  //Register thread
            {
                _modifyingThread = System.Threading.Thread.CurrentThread;
            }
            else if (_modifyingThread != System.Threading.Thread.CurrentThread)
            {
                string threadInformation = string.Format("DeviceRepositor must not be used by two threads. First thread: {0} now thread {1} tries to access.", GetThreadName(_modifyingThread), GetThreadName(System.Threading.Thread.CurrentThread));
                throw new InvalidOperationException(threadInformation);
            }
        }

        private string GetThreadName(System.Threading.Thread thread)
        {
            string name = thread.Name;

            if (string.IsNullOrEmpty(name))
            {
                name = string.Format("Id:{0}{1}", thread.ManagedThreadId, thread.IsThreadPoolThread ? "-Pool" : string.Empty);
            }

            return name;
        }

        /// <summary>
        /// Removing an unknown serial number throws rather than being ignored.
        /// </summary>
        internal void RemoveDevice(int serialNumber)
        {
            if (!_devices.ContainsKey(serialNumber))
                throw new Exception("Cannot remove device with snr=" + serialNumber + "; device is not known.");


            IDevice dev = _devices[serialNumber];

            // The entry is removed before DeviceRemoved fires, so handlers no longer find the
            // device through the indexer.
            _devices.Remove(serialNumber);

            if (DeviceRemoved != null)
                DeviceRemoved(this, new DeviceEventArgs(dev));

            // Disposal comes last so DeviceRemoved handlers can still read the device.
            if (dev is IDisposable)
                (dev as IDisposable).Dispose();
        }

        void _input_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
        {
            // Telegrams arriving before Connected or after ConnectionLost are dropped, so no
            // device is created for a link that is down.
            if (_isConnected)
            {
                IDevice dev = this[e.Telegram.SerialNumber];
                if (dev != null)
                {

                    //Device reboot without start when using OMComm 2.01
                    if (dev.DeviceType == GALVONIADeviceType.MAX
                        || dev.DeviceType == GALVONIADeviceType.DON
                        || dev.DeviceType == GALVONIADeviceType.UNDEFINED
                        || dev.DeviceType == GALVONIADeviceType.LEO_2
                        )
                    {
                        // A device of one of these types is replaced when a later telegram shows a
                        // different, defined type; an UNDEFINED result keeps the existing device.
                        GALVONIADeviceType newType = ZalmetroDRV.Devices.DeviceFactory.GetDeviceType(e.Telegram);
                        if (newType != GALVONIADeviceType.UNDEFINED
                            && newType != dev.DeviceType
                            )
                        {
                            // Removal fires DeviceRemoved and disposes the old object before a new
                            // one is created under the same serial number, so listeners see a
                            // remove followed by an add.
                            RemoveDevice(e.Telegram.SerialNumber);
                            dev = null;
                        }
                    }
                }

                if (dev == null)
                {                    
                    // The factory may return null, in which case the telegram creates no device.
                    dev = _deviceFactory.CreateDevice(e.Telegram, Comm, Comm);
                    if (dev != null)
                    {
                        AddNewDevice(dev);

                        ClassicDeviceImpl classic = dev as ClassicDeviceImpl;    
                        if(classic!=null)                    
                            classic.ReProcessPowerOnTele(e.Telegram as ZalmetroDRV.Utils.ITelegramType0);
                    }
                }
            }
        }


        #region IDisposable Members

        /// <summary>
        /// Disposes the input context and all devices held by this repository.
        /// </summary>
        public void Dispose()
        {
            if (_inputContext != null)
            {
                _inputContext.Dispose();
                _inputContext = null;
            }

            // Devices are disposed but left in the dictionary, and no DeviceRemoved events are
            // raised.
            foreach (IDevice device in _devices.Values)
            {
                if(device is IDisposable)
                    (device as IDisposable).Dispose();
            }            
        }



        #endregion

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<IDevice> GetEnumerator()
        {
            foreach (KeyValuePair<int, IDevice> entry in _devices)
                yield return entry.Value;
        }

        IDeviceFactory IEditableDeviceRepository.DeviceFactory
        {
            get { return DeviceFactory; }
        }

        void IEditableDeviceRepository.RemoveDevice(int serialNumber)
        {
            RemoveDevice(serialNumber);
        }

        void IEditableDeviceRepository.AddNewDevice(IDevice dev)
        {
            AddNewDevice(dev);
        }


    }


    internal class DeviceEventArgs : EventArgs
    {
        IDevice _device;

        public DeviceEventArgs(IDevice device)
        {
            _device = device;
        }

        public IDevice Device
        {
            get { return _device; }
        }
    }
}
