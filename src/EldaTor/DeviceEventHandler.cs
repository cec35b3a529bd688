/*
 * Signature for device event handlers, taking the sender and DeviceEventArgs.
 */
namespace EldaTor
{
    public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);
}
