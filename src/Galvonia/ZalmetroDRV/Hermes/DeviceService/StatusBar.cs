using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Handles the communication with the statusbar-subsystem of the device.
    /// </summary>
    internal class StatusBar : IStatusBar
    {
        #region private Classmembers
        private DeviceService _deviceService = null;
        #endregion

        #region constructor
        internal StatusBar(DeviceService deviceService)
        {
            this._deviceService = deviceService;
        }
        #endregion


        #region Private Methods
        private ISol device
        {
            get
            {
                return (ISol)(_deviceService.Device);
            }
        }

        /// <summary>
        /// Index 0 is GetMore and every other icon uses 1. HandleSubsystemCommand maps incoming
        /// indices back the same way.
        /// </summary>
        private byte GetIconIndex(StatusBarIcon icon)
        {
            if (icon == StatusBarIcon.GetMore)
                return 0;
            else
                return 1;
        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// Set which icon-events shall be received.
        /// </summary>
        /// <param name="icons">The icons, for who event-messages shall be received.</param>
        public void EnableEvents(params StatusBarIcon[] icons)
        {
            byte[] cmd = new byte[2];

            cmd[0] = 0x01;

            int enableBits = 0;

            foreach (StatusBarIcon icon in icons)
            {
                // Each icon's enum value is a bit position. Example: values 0 and 1 give 0x03.
                // Values of 8 or more are lost by the byte cast below.
                enableBits |= (1 << (byte)icon);
            }

            cmd[1] = (byte)enableBits;

            // A call with no icons sends a mask of 0.
            device.Commands.AddCMDBlock(0, 1, false, ProtocolFactory.CreateCommand(cmd));
        }

        private void SetIconState(StatusBarIcon icon, byte red, byte green, byte blue, byte interval)
        {
            // Subsystem command 0x02 carries the icon, then R, G, B, then the blink interval. The
            // alpha part of the colour is dropped.
            byte[] cmd = new byte[6];

            cmd[0] = 0x02;
            cmd[1] = (byte)icon;
            cmd[2] = red;
            cmd[3] = green;
            cmd[4] = blue;
            cmd[5] = interval;
            device.Commands.AddCMDBlock(0, 1, false, ProtocolFactory.CreateCommand(cmd));
        }

        /// <summary>
        /// Set the state of an icon.
        /// </summary>
        /// <param name="icon">References the icon, whose state shall be changed.</param>
        /// <param name="color">The icon's new color-state.</param>
        /// <param name="interval">The icon's new blink-state.</param>
        public void SetState(StatusBarIcon icon, System.Drawing.Color color, byte interval)
        {
            SetIconState(icon, color.R, color.G, color.B, interval);
        }

        /// <summary>
        /// Restores the previous state of an icon.
        /// </summary>
        /// <param name="icon">References the icon, whose state shall be restored.</param>
        public void RestoreState(StatusBarIcon icon)
        {
            byte[] cmd = new byte[2];

            // Subsystem command 0x03 asks the device to restore the icon's previous state.
            cmd[0] = 0x03;
            cmd[1] = (byte)icon;
            device.Commands.AddCMDBlock(0, 1, false, ProtocolFactory.CreateCommand(cmd));
        }
        #endregion

        #region Public Events
        /// <summary>
        /// Fired, when an icon has been touched.
        /// </summary>
        public event IconTouchedEventHandler IconTouched;
        #endregion

        #region Internal Methods
        /// <summary>
        /// Handle a received subsystem command.
        /// </summary>
        /// <param name="commandData">Reference to the raw data.</param>
        internal void HandleSubsystemCommand(IList<byte> commandData)
        {
            byte cmd = commandData[0];

            switch (cmd)
            {
                case 0x10:
                    // A touch index of 0 means GetMore and anything else means Messaging.
                    if (this.IconTouched != null)
                        this.IconTouched(this,
                            new IconTouchedEventArgs((commandData[1] == 0 ? StatusBarIcon.GetMore : StatusBarIcon.Messaging)));
                    break;
            }
        }

        internal void Reset()
        {
            this.IconTouched = null;
        }
        #endregion
    }
}
