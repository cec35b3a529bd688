using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Bluetooth;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Cryptography;
using GALVONIA.ZalmetroDRV.Hermes.DeviceService;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using GALVONIA.ZalmetroDRV.Hermes.Logging;
using GALVONIA.ZalmetroDRV.Hermes.Maintenance;
using GALVONIA.ZalmetroDRV.Hermes.Messaging;
using GALVONIA.ZalmetroDRV.Hermes.Ordercard;
using GALVONIA.ZalmetroDRV.Hermes.Perform;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.Devices.Hermes
{
    /// <summary>
    /// A Sol handheld. Each power-on of a new session brings new services; the Sol then gets
    /// START_SESSION with the session id of its power-on.
    /// </summary>
    internal class SolDevice : HermesDevice, ISol
    {
        [Flags]
        internal enum HardwareOptions : byte
        {
            BluetoothAvailable = 0x01,
            SolT = 0x02,
            OrdercardAvailable = 0x04,
            MSRAvailable = 0x08,
            NFCAvailable = 0x10
        }

        [Flags]
        internal enum Reserved0 : byte
        {
            Emulation = 0x01
        }

        private DeviceEVENTSolPowerOn _powerOn;
        private ScriptingService _scripting;
        private LoggingService _logging;
        private MessagingImpl _messaging;
        private OrdercardImpl _ordercard;
        private BluetoothService _bluetooth;

        internal SolDevice(int serialNumber, IHermesComm comm)
            : base(GALVONIADeviceType.SOL, serialNumber, comm)
        {
        }

        internal override bool IsNewSession(DeviceEVENTPowerOn data)
        {
            return _powerOn == null || _powerOn.SessionID != data.SessionID;
        }

        protected override void ReceivedPowerOnOverride(DeviceEVENTPowerOn powerOnData)
        {
            DisposeSolServices();
            _powerOn = (DeviceEVENTSolPowerOn)powerOnData;
            SetVersion(_powerOn.Version);
            _scripting = new ScriptingService(this);
            _logging = new LoggingService(this);
            _messaging = new MessagingImpl(this);
            if ((_powerOn.HardwareOptions & HardwareOptions.OrdercardAvailable) != 0)
                _ordercard = new OrdercardImpl(this);
            if ((_powerOn.HardwareOptions & HardwareOptions.BluetoothAvailable) != 0)
                _bluetooth = (BluetoothService)ServiceFactory.CreateBluetooth(this);

            List<byte> startSession = new List<byte>();
            startSession.Add((byte)DeviceCommand.START_SESSION);
            CommandBlock.AddInt32(_powerOn.SessionID, startSession);
            Commands.AddCMDBlock((int)HermesService.DEVICE, 0, ProtocolFactory.CreateCommand(startSession));
        }

        protected override bool ProcessCommandsBlock(RawCommandBlock block)
        {
            return base.ProcessCommandsBlock(block)
                || _scripting.DecodeReceivedComandBlock(block)
                || _logging.DecodeReceivedComandBlock(block)
                || (_bluetooth != null && _bluetooth.DecodeReceivedComandBlock(block));
        }

        private void DisposeSolServices()
        {
            if (_scripting != null) _scripting.Dispose();
            if (_logging != null) _logging.Dispose();
            if (_messaging != null) _messaging.Dispose();
            if (_ordercard != null) _ordercard.Dispose();
            if (_bluetooth != null) _bluetooth.Dispose();
            _ordercard = null;
            _bluetooth = null;
        }

        public override void Dispose()
        {
            DisposeSolServices();
            base.Dispose();
        }

        internal override bool FirmwareUpgradeFailed
        {
            get { return _powerOn != null && _powerOn.FirmwareUpgradeFailed; }
        }

        internal bool IsScriptingRunning
        {
            get { return _powerOn != null && _powerOn.ScriptingRunning; }
        }

        internal IScripting ScriptingService
        {
            get { return _scripting; }
        }

        public override HermesManager.ConnectionType ConnectionType
        {
            get { return _powerOn.ConnectionType; }
        }

        #region ISol

        public int ResourceChecksum
        {
            get { return _powerOn.ResourceChecksum; }
        }

        public int DataChecksum
        {
            get { return _powerOn.DataChecksum; }
        }

        public IBluetooth Bluetooth
        {
            get { return _bluetooth; }
        }

        public IMessaging Messaging
        {
            get { return _messaging; }
        }

        public IOrdercard OrderCard
        {
            get { return _ordercard; }
        }

        /// <summary>
        /// No cryptography service is implemented.
        /// </summary>
        public ICryptography Cryptography
        {
            get { return null; }
        }

        public bool IsMSRReaderAvailable
        {
            get { return (_powerOn.HardwareOptions & HardwareOptions.MSRAvailable) != 0; }
        }

        public bool IsNFCReaderAvailable
        {
            get { return (_powerOn.HardwareOptions & HardwareOptions.NFCAvailable) != 0; }
        }

        public SolDisplayType DisplayType
        {
            get { return (_powerOn.HardwareOptions & HardwareOptions.SolT) != 0 ? SolDisplayType.SolT : SolDisplayType.SolO; }
        }

        public void RestartSol()
        {
            Maintenance.RestartSol();
        }

        public void EraseUserData()
        {
            Maintenance.EraseUserData();
        }

        IFileIO ISol.FileIO
        {
            get { return FileIO; }
        }

        IDeviceService ISol.DeviceService
        {
            get { return DeviceService; }
        }

        public int SessionID
        {
            get { return _powerOn.SessionID; }
        }

        public uint SessionTime
        {
            get { return _powerOn.SessionTime; }
        }

        #endregion
    }
}
