/*
 * Extends the device repository with add and remove-by-serial operations, and exposes the factory
 * used to build devices.
 */
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices
{
    internal interface IEditableDeviceRepository : IDeviceRepository
    {
        void RemoveDevice(int serialNumber);
        void AddNewDevice(IDevice dev);
        IDeviceFactory DeviceFactory { get; }
    }
}
