/*
 * Byte identifiers of the two status bar icons.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum StatusBarIcon : byte
    {
        GetMore = 0,
        Messaging = 1
    }
}
