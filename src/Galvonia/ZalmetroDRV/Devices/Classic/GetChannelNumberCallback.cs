/*
 * Callback that receives the queried network device and its reported channel number.
 */
namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    internal delegate void GetChannelNumberCallback(INetworkDevice device, int channelNumber);
}
