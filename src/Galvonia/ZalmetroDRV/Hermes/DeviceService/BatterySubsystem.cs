/*
 * Battery command code 1 enables events, and event code 16 reports the battery state.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum BatterySubsystem : byte
    {
        ENABLE_BATTERY_EVENTS_COMMAND = 1,
        BATTERY_STATE_EVENT = 16
    }
}
