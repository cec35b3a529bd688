using System;

using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Implements the hermes device protocol device-service.
    /// </summary>
    internal class DeviceService : ServiceBase, IDeviceService
    {
        #region private Enums
        internal enum DevCmds
        {
            START_SESSION = 0x01
        }
        #endregion

        #region private Classmembers
        private StatusBar _statusBar = null;
        private PlainMSR _msr = null;
        private NFC _nfc = null;
        private Battery _battery = null;
        #endregion private Classmembers

        #region private Ordercard member
        private Ordercard _ordercard = null;
        #endregion private Ordercard member

        #region constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="target">Reference to the target device.</param>
        public DeviceService(HermesDevice target) :
            base(target, HermesService.DEVICE)
        {
            // The handler is hooked up before the sub-services are built, so blocks arriving
            // during construction still reach the switch below.
            this.ReceivedCommandBlock
                += new EventHandler<ReceivedCommandBlockEventArgs>(
                                DeviceService_ReceivedCommandBlock);

            // The order card, status bar and battery are always built here, while the MSR and NFC
            // readers are built lazily on first access because they depend on the hardware.
            this._ordercard = new Ordercard(target);
            this._statusBar = new StatusBar(this);
            this._battery = new Battery(target);
        }
        #endregion constructor

        #region public properties
        /// <summary>
        /// Readonly property for the device's statusbar.
        /// </summary>
        public IStatusBar StatusBar
        {
            get
            {
                return this._statusBar;
            }
        }

        /// <summary>
        ///  Readonly property for the device's magnetic stripe card reader.
        /// </summary>
        public IPlainMSR MSR
        {
            get
            {
                // The reader is created on first access, and only if the device reports one.
                // Otherwise every access throws, so callers should check availability first.
                if (this._msr == null)
                {
                    if (((ISol)this.Device).IsMSRReaderAvailable)
                        this._msr = new PlainMSR(this.Device);
                    else
                        throw new InvalidOperationException("Device " + this.Device.SerialNumber + " has no MSR-reader!");
                }

                return this._msr;
            }
        }

        /// <summary>
        ///  Readonly property for the device's near field communication reader.
        /// </summary>
        public INFC NFC
        {
            get
            {
                if (this._nfc == null)
                {
                    // This follows the same lazy rule as MSR: the reader is created once, and only
                    // when the device reports an NFC reader.
                    if (((ISol)this.Device).IsNFCReaderAvailable)
                        this._nfc = new NFC(this.Device);
                    else
                        throw new InvalidOperationException("Device " + this.Device.SerialNumber + " has no NFC-reader!");
                }

                return this._nfc;
            }
        }

        /// <summary>
        /// Readonly property for the device's battery.
        /// </summary>
        public IBattery Battery
        {
            get
            {
                return this._battery;
            }
        }
        #endregion public properties

        #region private methods
        /// <summary>
        /// Fired, when a command block for the device service has been received.
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">EventArgs containing the command block.</param>
        private void DeviceService_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            // The block ID selects the subsystem: 0 is the service itself, and 1 to 4 are status
            // bar, MSR, NFC and battery. Other IDs are dropped silently.
            switch (e.Block.ID)
            {
                case 0x00:
                    this.HandleServiceCommandBlock(e.Block);
                    break;

                case 0x01:
                    this._statusBar.HandleSubsystemCommand(e.Block.CommandData);
                    break;

                case 0x02:
                    // _msr and _nfc stay null until their properties have been read once. A block
                    // for them before that is dropped, as no read can be pending.
                    if (this._msr != null)
                        this._msr.HandleSubsystemCommand(e.Block.CommandData);
                    break;

                case 0x03:
                    if (this._nfc != null)
                        this._nfc.HandleSubsystemCommand(e.Block.CommandData);
                    break;

                case 0x04:
                    this._battery.HandleSubsystemCommand(e.Block.CommandData);
                    break;
            }
        }

        /// <summary>
        /// Handle a ServiceCommand, that has been received.
        /// </summary>
        /// <param name="cmdBlock">Reference to the received commandblock.</param>
        private void HandleServiceCommandBlock(ICommandBlock cmdBlock)
        {
            // The first data byte is the service command. Flip state and power state carry their
            // new value in the second byte.
            byte cmd = cmdBlock.CommandData[0];
            switch (cmd)
            {
                case 0x01:
                    // The factory picks the event type from the block, and Parse then fills it
                    // from the same block.
                    DeviceEVENTPowerOn evPowerOn = DeviceEVENTPowerOnFactory.BuildPWOnData(cmdBlock);
                    evPowerOn.Parse(cmdBlock);
                    this.ReceivedPowerOn(evPowerOn);
                    break;

                case 0x04:          // flipstate
                    // Only arrives after EnableFlipStateEvents has been sent to the device.
                    if (FlipStateChanged != null)
                        FlipStateChanged(this, new FlipStateChangedEventArgs((FlipState)cmdBlock.CommandData[1]));
                    break;

                // Only arrives after EnablePowerStateEvents has been sent to the device.
                case 0x03:          // powerstate
                    if (PowerStateChanged != null)
                        PowerStateChanged(this, new PowerStateChangedEventArgs((PowerState)cmdBlock.CommandData[1]));
                    break;

                case 0x10:          // ordercard read result
                    this.Ordercard.HandleCommandBlock(cmdBlock);
                    break;

                default:
                    // Any unrecognised service command throws, so a new command code from the
                    // device must get its own case here.
                    throw new Exception("Unknown command in DeviceService command block received. cmd=0x" + cmd.ToString("X02"));
            }
        }

        /// <summary>
        /// Handle the DevicePowerOn event
        /// </summary>
        /// <param name="data">Special data containing the data from the Device Power On EventPackage</param>
        private void ReceivedPowerOn(DeviceEVENTPowerOn data)
        {
            ((HermesDevice)Device).OnReceivedPowerOn(data);
        }
        #endregion private methods

        #region public methods

        #region bold events
        /// <summary>
        /// Enable event-messages for flipstate-changes.
        /// </summary>
        public void EnableFlipStateEvents()
        {
            // Service command 0x03 subscribes to flip state changes, and the device then reports
            // them with command 0x04.
            var cmdData = new System.Collections.Generic.List<byte>();
            cmdData.Add(0x03);
            this.Device.Commands.AddCMDBlock(0, 0, false, ProtocolFactory.CreateCommand((System.Collections.Generic.IList<byte>)cmdData));

        }

        /// <summary>
        /// Enable event-meesages for powerstate-changes.
        /// </summary>
        public void EnablePowerStateEvents()
        {
            // Service command 0x02 subscribes to power state changes, and the device then reports
            // them with command 0x03.
            var cmdData = new System.Collections.Generic.List<byte>();
            cmdData.Add(0x02);

            this.Device.Commands.AddCMDBlock(0, 0, false, ProtocolFactory.CreateCommand((System.Collections.Generic.IList<byte>)cmdData));
        }
        #endregion bold events
        #endregion public methods

        #region events
        /// <summary>
        /// Fired, when the device has signalized a change of the flipstate.
        /// <remarks>To make this event work, you have to enable this event
        /// by using the method EnableFlipStateEvents().</remarks>
        /// </summary>
        public event EventHandler<FlipStateChangedEventArgs> FlipStateChanged;
        /// <summary>
        /// Fired, when the device has signalized a change in the powerstate.
        /// <remarks>To make this event work, you have to enable this event
        /// by using the method EnablePowerStateEvents().</remarks>
        /// </summary>
        public event EventHandler<PowerStateChangedEventArgs> PowerStateChanged;
        #endregion events

        #region IDeviceService Members
        /// <summary>
        /// Order card property to control the order card from.
        /// </summary>
        /// <value>Reference to the order card engine.</value>
        public Ordercard Ordercard
        {
            get { return _ordercard; }
        }

        /// <summary>
        /// Forces an exception on the firmware of the device with friendly device error exception
        /// </summary>
        public void SetFriendlyException()
        {
            // This goes straight into the command list instead of through AddCMDBlock, as service
            // command 0x20.
            this.Device.Commands.CommandList.Add(HermesCommandBuilder.CreateCMDBlock(HermesService.DEVICE, 0x00, new byte[] { 0x20 }));
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Resets the device service and all sub services
        /// </summary>
        internal void Reset()
        {
            // Clearing the events drops every subscriber, so callers must re-subscribe and
            // re-enable events after a reset.
            FlipStateChanged = null;
            PowerStateChanged = null;

            // The status bar is always built in the constructor, so it needs no null check.
            this._statusBar.Reset();

            if (_ordercard != null)
                _ordercard.Reset();

            // The lazy readers may never have been created, which is why they are checked for null
            // before resetting.
            if (this._msr != null)
                this._msr.Reset();

            if (this._nfc != null)
                this._nfc.Reset();

            if (this._battery != null)
                this._battery.Reset();
        }
        #endregion
    }
}
