/*
 * Status bar event code 16 reports a touched icon.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum StatusBarEvent : byte
    {
        ICON_TOUCHED = 16
    }
}
