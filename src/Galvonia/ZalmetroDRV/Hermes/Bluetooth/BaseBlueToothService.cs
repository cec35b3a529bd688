/*
 * Holds what every bluetooth client service shares: the owning BluetoothService, the subsystem id
 * that ID returns, and a usable flag. StopUsage switches that flag off, and nothing sets it back
 * to true. Derived services override the receive, reset and type hooks and must supply
 * PreSaveCommandBlocks.
 */
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Common base for bluetooth client services
    /// </summary>
    abstract class BaseBlueToothService : IBTService
    {
        internal abstract void PreSaveCommandBlocks();

        #region private members
        private BluetoothService _bluetoothService = null;
        private int _subSystemId = 0;
        private bool thisIsUsable = true;
        #endregion

        internal BaseBlueToothService(BluetoothService bluetoothService, int subSystemId)
        {
            _bluetoothService = bluetoothService;
            _subSystemId = subSystemId;
        }

        protected IBluetooth BluetoothService
        {
            get { return _bluetoothService; }
        }

        protected bool ThisIsUsable
        {
            get { return thisIsUsable; }
        }

        /// <summary>
        /// The default ignores every telegram; overrides decide by ID which ones belong to them.
        /// </summary>
        internal virtual void ClientTelegramReceived(ICommandBlock commandBlock)
        {
        }

        internal virtual void Reset()
        {
        }

        internal virtual void StopUsage()
        {
            thisIsUsable = false;
        }

        /// <summary>
        /// Stays UNKNOWN unless a derived service overrides it or implements
        /// IBTService.BTServiceType explicitly.
        /// </summary>
        public virtual BTServiceType BTServiceType
        {
            get { return BTServiceType.UNKNOWN; }
        }

        public int ID
        {
            get { return _subSystemId; }
        }
    }
}
