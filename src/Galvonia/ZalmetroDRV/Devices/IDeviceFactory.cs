/*
 * Builds a device from a power-on telegram, or from an explicit type and serial number, each wired
 * to output and input channels.
 */
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices
{
    internal interface IDeviceFactory
    {
        IDevice CreateDevice(ITelegram powerOnTele, IOMCommOut output, IOMCommIn input);
        IDevice CreateDevice(GALVONIADeviceType devType, int serialnumber, IOMCommOut output, IOMCommIn input);
    }
}
