/*
 * Parameterless notification callback; its signature passes no result.
 */
namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    internal delegate void GetSerialNumberCallback();
}
