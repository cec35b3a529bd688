/*
 * Status bar command codes: enable icon events, set icon state and restore icon state.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum StatusBarCommand : byte
    {
        ENABLE_ICON_EVENTS = 1,
        SET_ICON_STATE = 2,
        RESTORE_ICON_STATE = 3
    }
}
