/*
 * Device service event codes; ENABLE_ORDERCARD_RESULT shares the value 16 with the
 * ENABLE_ORDERCARD command.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum DeviceEvent : byte
    {
        POWER_ON = 1,

        POWER_STATE_CHANGED = 3,

        FLIP_STATE_CHANGED = 4,
        
        ENABLE_ORDERCARD_RESULT = 16
    }
}
