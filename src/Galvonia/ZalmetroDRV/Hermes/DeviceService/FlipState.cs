/*
 * Orientation reported by flip-state events: normal (0) or inverted (1).
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum FlipState
    {
        NORMAL = 0,
        
        INVERTED = 1
    }
}
