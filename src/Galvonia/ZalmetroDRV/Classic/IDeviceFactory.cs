/*
 * Builds an internal classic-device object from a given IDevice.
 */
using GALVONIA.ZalmetroDRV.Devices;

namespace GALVONIA.ZalmetroDRV.Classic
{
    internal interface IDeviceFactory
    {
        ICommonClassicDeviceInternal CreateCommonDevice(IDevice dev);
    }
}
