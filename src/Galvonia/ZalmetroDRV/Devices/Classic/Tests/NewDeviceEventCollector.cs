using System;
using System.Collections.Generic;
using System.Linq;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic.Tests
{
    /// <summary>
    /// A helperclass that stores new devices into a list when raised by. a device repository.
    /// </summary>
    class NewDeviceEventCollector
    {
        /// <summary>
        /// Keeps references of new devices that are raised.
        /// </summary>
        public readonly IList<IDevice> Devices = new List<IDevice>();

        /// <summary>
        /// Initializes a new instance of the NewDeviceEventCollector class.
        /// </summary>
        /// <param name="devRepo"></param>
        public NewDeviceEventCollector(IDeviceRepository devRepo)
        {
            // The collector keeps the repository's events hooked for its whole lifetime and never
            // unsubscribes.
            devRepo.NewDevice += new EventHandler<DeviceEventArgs>(devRepo_NewDevice);
            devRepo.DeviceRemoved += new EventHandler<DeviceEventArgs>(devRepo_RemovedDevice);
        }

        void devRepo_RemovedDevice(object sender, DeviceEventArgs e)
        {
            // Only the first matching entry is removed if the same device was added twice.
            if(Devices.Contains(e.Device))
                Devices.Remove(e.Device);
        }

        void devRepo_NewDevice(object sender, DeviceEventArgs e)
        {
            // Duplicates are not filtered out.
            Devices.Add(e.Device);
        }
    }
}
