/*
 * Device service command codes: session start and event enabling at 1 to 3, order card at 16 and
 * 17, and friendly exception at 32.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum DeviceCommand : byte
    {
        START_SESSION = 1,

        ENABLE_POWERSTATE_EVENTS = 2,

        ENABLE_FLIPSTATE_EVENTS = 3,
        
        ENABLE_ORDERCARD = 16,

        DISABLE_ORDERCARD = 17,
        
        SET_FRIENDLY_EXCEPTION = 32
    }
}
