/*
 * Drives one Hermes device through its own event thread. Incoming command blocks for this serial
 * number are queued under a shared lock, and a signal wakes the thread. The thread first runs
 * delegates queued with BeginInvoke, then hands each block to the device service and, once a
 * new-session power-on has created them, to the frontend, file, diagnostics and maintenance
 * services. After each pass the pending Commands are converted to raw blocks and sent in one
 * batch. Power-on handling recreates the services, and Dispose stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Utils.Hermes;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.DeviceService;
using System.Net;

namespace GALVONIA.ZalmetroDRV.Devices.Hermes
{
    /// <summary>
    /// Base class for Hermes devices
    /// </summary>
    internal abstract class HermesDevice : DeviceImpl, GALVONIA.ZalmetroDRV.Hermes.IHermesDevice, GALVONIA.ZalmetroDRV.Hermes.IHermesTreadVerification, IDisposable
    {
        /// <summary>
        /// Decides whether a power-on event starts a new session; true makes OnReceivedPowerOn
        /// rebuild all services.
        /// </summary>
        internal abstract bool IsNewSession(DeviceEVENTPowerOn data);

        public event EventHandler PreTransmit;
        internal event EventHandler PreSaveCommandBlocks;
        public event EventHandler ReceivedPowerOn;
        internal event EventHandler<ErrorProviderEventArgs> ErrorProvider;

        internal abstract bool FirmwareUpgradeFailed { get; }

        private IHermesComm _comm;
        private GALVONIA.ZalmetroDRV.Hermes.IMacros _macros;
        /// <summary>
        /// Volatile because it is set by the receiving thread, cleared by the event thread and may
        /// be read from any thread without the lock.
        /// </summary>
        private volatile bool _powerOnPending;
        private GALVONIA.ZalmetroDRV.Hermes.IFrontend _frontend;
        private GALVONIA.ZalmetroDRV.Hermes.FileIO.FileIOService _fileIO;
        private GALVONIA.ZalmetroDRV.Hermes.Maintenance.IMaintenance _maintenance;
        private GALVONIA.ZalmetroDRV.Hermes.Diagnostics.IDiagnostics _diagnostics;
        private GALVONIA.ZalmetroDRV.Hermes.Resources.IResources _resources;
        private GALVONIA.ZalmetroDRV.Hermes.Data.IData _data;
        private GALVONIA.ZalmetroDRV.Hermes.DeviceService.DeviceService _deviceService;

        /// <summary>
        /// Set only after the services exist; until then, received blocks reach only the device
        /// service. An exception in the event loop clears it again.
        /// </summary>
        private bool _isInitialized = false;
        private volatile bool _stopEventThread = false;
        private Thread _eventThread = null;
        /// <summary>
        /// Auto-reset, so a single Set wakes one loop pass. That pass drains everything queued so
        /// far, so several Sets before a wake cost nothing extra.
        /// </summary>
        private AutoResetEvent _eventPending = new AutoResetEvent(false);
        private List<RawCommandBlock> _receivedBlocks = new List<RawCommandBlock>();
        private List<DeviceMethodEntry> _deviceMethods = new List<DeviceMethodEntry>();
        /// <summary>
        /// Guards both _receivedBlocks and _deviceMethods, which are filled by other threads and
        /// drained by the event thread.
        /// </summary>
        private object _eventSync = new object();
        /// <summary>
        /// Blocks gathered by SaveCommandBlocks and held until Transmit sends them together.
        /// </summary>
        private List<RawCommandBlock> _savedBlocks = new List<RawCommandBlock>();

        internal HermesDevice(GALVONIADeviceType devType, int serialNumber, IHermesComm comm)
            : base(devType, serialNumber)
        {
            // The thread starts before _comm is hooked up, but it blocks on _eventPending until a
            // block or invocation arrives, so it finds nothing half set up.
            _eventThread = new Thread(EventThreadStart);
            _eventThread.Name = string.Format("{0}-{1} Device Thread", serialNumber, devType);
            _eventThread.Start();
            _comm = comm;
            _comm.Received += new EventHandler<CommandBlocksReceivedEventArgs>(_comm_Received);
            _deviceService = new DeviceService(this);
        }

        void _comm_Received(object sender, CommandBlocksReceivedEventArgs e)
        {
            // The comm object is shared, so only blocks whose source matches this device's serial
            // number are taken.
            if (e.SourceId == SerialNumber)
                OnReceived(e.CommandBlocks);
        }

        private bool BlocksContainPowerOnEvent(IEnumerable<RawCommandBlock> blocks)
        {
            foreach (RawCommandBlock block in blocks)
            {
                // A block counts as power-on when it belongs to the device service and its first
                // data byte is the power-on event code.
                if (block.ServiceId == (int)HermesService.DEVICE
                    && block.Data[0] == (int)DeviceEvent.POWER_ON)
                    return true;
            }
            return false;
        }

        internal virtual void OnReceived(IEnumerable<RawCommandBlock> blocks)
        {
            lock (_eventSync)
            {
                // A power-on drops blocks still waiting from before it, so stale traffic from the
                // previous boot is never processed. Blocks in the same batch as the power-on are
                // kept.
                if (BlocksContainPowerOnEvent(blocks))
                {
                    PowerOnPending = true;
                    _receivedBlocks.Clear();
                }
                _receivedBlocks.AddRange(blocks);
            }
            // Signalled outside the lock so the woken thread can take the lock at once.
            _eventPending.Set();
        }

        internal void SaveCommandBlocks()
        {
            _logger.Debug("HermesDevice.SaveCommandBlocks");

            // Throws unless called on the event thread, so Transmit may also run only there.
            VerifyThread();
            if (PreSaveCommandBlocks != null) PreSaveCommandBlocks(this, EventArgs.Empty);
            if (Commands != null)
            {
                List<RawCommandBlock> cmdBlocks =
                    new List<RawCommandBlock>(
                    GetCommandBlocks(Commands));
                if (cmdBlocks.Count > 0)
                    _savedBlocks.AddRange(cmdBlocks);
                // Clearing the list means the same commands are not saved twice on the next call.
                Commands.CommandList = null;
            }
        }

        public override bool Transmit()
        {
            _logger.Debug("HermesDevice.Transmit");

            if (PreTransmit != null) PreTransmit(this, EventArgs.Empty);
            SaveCommandBlocks();
            // Everything collected since the last send goes out in a single Send call. The list is
            // cleared even when it was empty, and the method reports success unconditionally.
            if (_savedBlocks.Count > 0)
                _comm.Send(SerialNumber, _savedBlocks);
            _savedBlocks.Clear();
            return true;
        }

        public void VerifyThread()
        {
            if (Thread.CurrentThread != _eventThread)
            {
                throw new InvalidOperationException("The method must be called from the devices event thread");
            }
        }

        private IList<RawCommandBlock> GetCommandBlocks(GALVONIA.ZalmetroDRV.Hermes.Commands.IHermes commands)
        {
            // The top-level count is only a capacity hint; flattening and sub-commands can yield
            // more entries.
            List<RawCommandBlock> retVal = new List<RawCommandBlock>(commands.CommandList.Count);
            ICommandList flattendCmdList = CommandListImpl.FlattenCommandList(commands.CommandList);
            foreach (ICommand cmd in flattendCmdList)
            {
                if (cmd is ICommandBlock)
                {
                    ICommandBlock cmdBlock = (ICommandBlock)cmd;
                    // Each sub-command becomes its own raw block sharing the parent's service, ID
                    // and sensitivity. For example, a block with 3 sub-commands gives 3 raw
                    // blocks.
                    foreach (ICommand subCmd in cmdBlock.Commands)
                    {
                        RawCommandBlock rawCmdBlock =
                            new RawCommandBlock(
                                cmdBlock.ServiceByVal,
                                cmdBlock.ID,
                                cmdBlock.Sensitive,
                                subCmd.RawData);
                        retVal.Add(rawCmdBlock);
                    }
                }
                else
                    throw new ArgumentException("Only ICommandBlock objects can be " +
                        "transmitted to Hermes devices.");
            }
            return retVal;
        }

        internal IPAddress IPAddress { get { return _comm.GetIPAddress(SerialNumber); } }

        internal void OnReceivedPowerOn(DeviceEVENTPowerOn data)
        {
            if (IsNewSession(data))
            {
                // Old services are disposed before new ones replace them; resources are fetched
                // anew rather than disposed.
                DisposeServices();
                _resources = GALVONIA.ZalmetroDRV.Hermes.Resources.ResourcesImpl.GetRessources(this);
                // The previous file service checks for files left open on the host before it is
                // replaced.
                if (_fileIO != null) _fileIO.CheckOpenFileOnHost("new PowerOn new session");
                _fileIO = GALVONIA.ZalmetroDRV.Hermes.ServiceFactory.CreateFileIO(this);
                _macros = GALVONIA.ZalmetroDRV.Hermes.ServiceFactory.CreateMacros(this);
                // Macros must exist first because the frontend is created with them.
                _frontend = GALVONIA.ZalmetroDRV.Hermes.ServiceFactory.CreateFrontend(this, _macros);
                _maintenance = GALVONIA.ZalmetroDRV.Hermes.ServiceFactory.CreateMaintenance(this);
                _diagnostics = GALVONIA.ZalmetroDRV.Hermes.ServiceFactory.CreateDiagnostics(this);
                // Reset runs after the services exist so the new frontend and resources start
                // clean. Only then is the device marked initialized and the hook and event raised.
                Reset();
                _isInitialized = true;

                ReceivedPowerOnOverride(data);
                if (ReceivedPowerOn != null) ReceivedPowerOn(this, EventArgs.Empty);
            }
            else
            {
                // A power-on in the same session keeps all services and only lets the existing
                // file service check for open files.
                _fileIO.CheckOpenFileOnHost("new PowerOn");
            }
        }

        protected virtual void ReceivedPowerOnOverride(DeviceEVENTPowerOn powerOnData)
        { }

        /// <summary>
        /// Specification of Hermes commands
        /// </summary>
        public GALVONIA.ZalmetroDRV.Hermes.Commands.IHermes Commands
        {
            get { return base.Commands as GALVONIA.ZalmetroDRV.Hermes.Commands.IHermes; }
        }

        public GALVONIA.ZalmetroDRV.Hermes.IMacros Macros { get { return _macros; } }

        public bool PowerOnPending { get { return _powerOnPending; } set { _powerOnPending = value; } }

        public GALVONIA.ZalmetroDRV.Hermes.IFrontend Frontend { get { return _frontend; } }

        public GALVONIA.ZalmetroDRV.Hermes.FileIO.FileIOService FileIO { get { return _fileIO; } }

        public GALVONIA.ZalmetroDRV.Hermes.Maintenance.IMaintenance Maintenance { get { return _maintenance; } }

        /// <summary>
        /// Casts the maintenance service to its concrete type. Another implementation would throw
        /// InvalidCastException; null stays null.
        /// </summary>
        public GALVONIA.ZalmetroDRV.Hermes.Maintenance.ISetup Setup { get { return (GALVONIA.ZalmetroDRV.Hermes.Maintenance.MaintenanceService)_maintenance; } }

        public GALVONIA.ZalmetroDRV.Hermes.Diagnostics.IDiagnostics Diagnostics { get { return _diagnostics; } }

        public GALVONIA.ZalmetroDRV.Hermes.Resources.IResources Resources { get { return _resources; } }
        public GALVONIA.ZalmetroDRV.Hermes.Data.IData Data { get { return _data; } }

        public abstract HermesManager.ConnectionType ConnectionType { get; }

        /// <summary>
        /// Queues the delegate for the event thread and wakes it. The returned entry is the handle
        /// to pass to EndInvoke.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            DeviceMethodEntry entry = new DeviceMethodEntry(this, method, args, false);
            lock (_eventSync)
            {
                _deviceMethods.Add(entry);
            }
            _eventPending.Set();
            return entry;
        }

        public object EndInvoke(IAsyncResult asyncResult)
        {
            DeviceMethodEntry entry = asyncResult as DeviceMethodEntry;
            if (entry == null)
            {
                throw new ArgumentException("Invalid type", "asyncResult");
            }
            // The entry must come from this device's BeginInvoke, since only this device's thread
            // will ever complete it.
            if (!ReferenceEquals(entry._caller, this))
            {
                throw new ArgumentException("EndInvoke called on other instance than BeginInvoke", "asyncResult");
            }
            if (!entry.IsCompleted)
            {
                // On the event thread, waiting would block the only thread that can run the entry,
                // so the queue is run directly instead.
                if (Thread.CurrentThread == _eventThread)
                {
                    InvokeAll();
                }
                else
                {
                    WaitHandle handle = entry.AsyncWaitHandle;
                    handle.WaitOne();
                    // The handle is closed right after the wait, so this entry can be ended only
                    // once from a waiting thread.
                    handle.Close();
                }
            }
            if (entry._exception != null)
            {
                // The exception was stored with wrappers from reflective invocation stripped, so
                // the caller sees the delegate's own exception.
                throw entry._exception;
            }
            return entry._retval;
        }

        public DeviceService DeviceService { get { return _deviceService; } }

        internal void Reset()
        {
            _logger.Debug("HermesDevice.Reset");

            // The device service is always reset; the frontend and resources are reset only when
            // they are the concrete types checked here.
            _deviceService.Reset();

            GALVONIA.ZalmetroDRV.Hermes.Frontend frontend = Frontend as GALVONIA.ZalmetroDRV.Hermes.Frontend;
            if (frontend != null)
                frontend.Reset();
            GALVONIA.ZalmetroDRV.Hermes.Resources.ResourcesImpl resources = Resources as GALVONIA.ZalmetroDRV.Hermes.Resources.ResourcesImpl;
            if (resources != null)
                resources.Reset();
        }

        /// <summary>
        /// Disposes the services but leaves the fields set. Resources and the device service are
        /// not disposed here.
        /// </summary>
        private void DisposeServices()
        {
            _logger.Debug("HermesDevice.DisposeServices");

            if (_fileIO != null) _fileIO.Dispose();
            if (_macros != null) _macros.Dispose();
            if (_frontend != null) _frontend.Dispose();
            if (_maintenance != null) _maintenance.Dispose();
            if (_diagnostics != null) _diagnostics.Dispose();
        }

        public virtual void Dispose()
        {
            if (_data != null)
                _data.Dispose();
            DisposeServices();
            // The flag plus a final signal lets the loop wake. It still finishes one pass, running
            // queued invocations and transmitting, before it sees the flag. Join waits at most
            // 2000 ms.
            _stopEventThread = true;
            _eventPending.Set();
            _eventThread.Join(2000);
            GC.SuppressFinalize(this);
        }

        private void EventThreadStart()
        {
            _logger.Info("Event thread for {0} started", this);

            while (!_stopEventThread)
            {
                try
                {
                    _eventPending.WaitOne();
                    // Queued invocations run before received blocks in every pass.
                    InvokeAll();
                    List<RawCommandBlock> blocks;
                    // The queue is copied and cleared under the lock so blocks can keep arriving
                    // while this batch is processed.
                    lock (_eventSync)
                    {
                        PowerOnPending = false;
                        blocks = new List<RawCommandBlock>(_receivedBlocks);
                        _receivedBlocks.Clear();
                    }
                    if (blocks.Count > 0)
                    {
                        _logger.Debug("Processing received command blocks");
                    }
                    foreach (RawCommandBlock block in blocks)
                    {
                        _logger.Debug("Processed " + block.ToString());
                        //dispatch to appropriate service processor
                        bool processed = _deviceService.DecodeReceivedComandBlock(block);
                        // The |= keeps a claim by the device service even when no other service
                        // claims the block.
                        if (_isInitialized)
                        {
                            processed |= ProcessCommandsBlock(block);
                        }
                        if (!processed)
                        {
                            _logger.Error("Received command block for unknown service: {0}", block);
                            // An unclaimed block ends the batch. The remaining blocks of the batch
                            // are lost because the queue was already cleared, and the catch below
                            // handles the exception.
                            throw new InvalidCastException(
                                "Received command block for unknown service: " + block);
                        }
                    }
                    if (blocks.Count > 0)
                    {
                        _logger.Debug("Completed processing received command blocks");
                    }
                    // Sends any commands queued by invocations or block handlers in this pass.
                    Transmit();
                }
                catch (Exception e)
                {
                    // Once an error occurs, received blocks go only to the device service until
                    // the next new-session power-on. Subscribers to ErrorProvider learn of the
                    // failure, and the loop keeps running.
                    _isInitialized = false;
                    _logger.ErrorException(string.Format("Exception in event thread for {0}", this), e);
                    if (ErrorProvider != null)
                    {
                        ErrorProvider(this, new ErrorProviderEventArgs(e));
                    }
                }
            }

            _logger.Info("Event thread for {0} ended", this);
        }

        protected virtual bool ProcessCommandsBlock(RawCommandBlock block)
        {
            // Short-circuits in this order, so the first service that claims a block is the only
            // one that sees it.
            return (Frontend.DecodeReceivedComandBlock(block)
                || FileIO.DecodeReceivedComandBlock(block)
                || Diagnostics.DecodeReceivedComandBlock(block)
                || Maintenance.DecodeReceivedComandBlock(block));
        }

        private void InvokeAll()
        {
            List<DeviceMethodEntry> controller;
            lock (_eventSync)
            {
                // Invocations run from a copy taken under the lock. Delegates queued while these
                // run wait for the next pass.
                controller = new List<DeviceMethodEntry>(_deviceMethods);
                _deviceMethods.Clear();
            }
            foreach (DeviceMethodEntry entry in controller)
            {
                entry.Invoke();
            }
        }

        /// <summary>
        /// Carries one queued call and its outcome, serving as the IAsyncResult that EndInvoke
        /// waits on.
        /// </summary>
        internal class DeviceMethodEntry : IAsyncResult
        {
            internal object[] _args;
            internal object _caller;
            internal Delegate _method;
            internal bool _synchronous;

            private object _invokeSyncObject = new object();

            internal Exception _exception = null;
            internal object _retval = null;
            private bool _isCompleted = false;
            private ManualResetEvent _resetEvent = null;

            internal DeviceMethodEntry(object caller, Delegate method, object[] args, bool synchronous)
            {
                _caller = caller;
                _method = method;
                _args = args;
                _synchronous = synchronous;
            }

            internal void Invoke()
            {
                try
                {
                    // EventHandler delegates are called directly. The sender is the caller when no
                    // arguments were given, otherwise the first argument, always with empty event
                    // args.
                    if (_method is EventHandler)
                    {
                        if (_args == null || _args.Length < 1)
                        {
                            ((EventHandler)_method)(_caller, EventArgs.Empty);
                        }
                        else
                        {
                            ((EventHandler)_method)(_args[0], EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // Any other delegate is called reflectively through its Invoke method with
                        // the stored arguments.
                        _retval = _method.GetType().GetMethod("Invoke").Invoke(_method, _args);
                    }
                }
                catch (Exception e)
                {
                    _exception = e.GetBaseException();
                }
                finally
                {
                    // Completion is signalled whether the call returned or threw, so EndInvoke
                    // waiters are always released.
                    Complete();
                }
            }

            ~DeviceMethodEntry()
            {
                if (_resetEvent != null)
                {
                    _resetEvent.Close();
                }
            }

            internal void Complete()
            {
                // Shares the lock with handle creation. A handle created after completion
                // therefore starts signalled, and one created before gets Set.
                lock (_invokeSyncObject)
                {
                    _isCompleted = true;
                    if (_resetEvent != null)
                    {
                        _resetEvent.Set();
                    }
                }
            }

            #region IAsyncResult Members

            public object AsyncState
            {
                get { return null; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    // Double-checked creation, so the handle is built lazily and only once.
                    if (_resetEvent == null)
                    {
                        lock (_invokeSyncObject)
                        {
                            if (_resetEvent == null)
                            {
                                _resetEvent = new ManualResetEvent(_isCompleted);
                            }
                        }
                    }
                    return _resetEvent;
                }
            }

            public bool CompletedSynchronously
            {
                // Entries from BeginInvoke are created with synchronous false, so this stays false
                // for them.
                get { return _isCompleted && _synchronous; }
            }

            public bool IsCompleted
            {
                get { return _isCompleted; }
            }

            #endregion
        }
        /// <summary>
        /// One NLog logger shared by all Hermes device instances.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice");
    }
}
