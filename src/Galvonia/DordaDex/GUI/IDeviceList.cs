using System.Collections.Generic;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Devices that have been seen, and those that have been selected.
    /// </summary>
    internal interface IDeviceList
    {
        /// <summary>
        /// This list holds all selected ("marked") devices.
        /// </summary>
        IList<Device> SelectedDevices { get; }
        /// <summary>
        /// This list holds all devices seen in the network since the beginning of the scan, regardles of their state.
        /// </summary>
        IList<Device> Devices { get; }
    }
}
