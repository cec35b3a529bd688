/*
 * Standard sender-plus-arguments handler signature for device events.
 */
namespace GALVONIA.ZalmetroDRV.Devices
{
    internal delegate void DeviceEventHandler(object sender, DeviceEventArgs e);
}
