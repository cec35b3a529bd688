using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Bluetooth subsystem of a SOL. BTServices changes only after GetBTServices completes.
    /// </summary>
    internal interface IBluetooth
    {
        /// <summary>
        /// contains newest list of bluetooth services
        /// </summary>
        IList<IBTService> BTServices { get; }

        /// <summary>
        /// Enable printer progress or not
        /// </summary>
        bool PrinterProgressEnabled { get; set; }

        /// <summary>
        /// Request the bluetooth service list from SOL
        /// </summary>
        /// <param name="callback">callback when operation finished</param>
        void GetBTServices(BluetoothServiceListReceived callback);
    }
}
