/*
 * Disposable, enumerable collection of devices indexed by serial number. It raises events when
 * devices are added or removed and exposes its communication channel.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices
{
    internal interface IDeviceRepository : IDisposable, IEnumerable<IDevice>
    {
        event EventHandler<DeviceEventArgs> NewDevice;
        event EventHandler<DeviceEventArgs> DeviceRemoved;
        IOMComm Comm { get; }
        IDevice this[int serialNumber] { get; }
    }
}
