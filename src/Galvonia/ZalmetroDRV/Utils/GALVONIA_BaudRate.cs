/*
 * Supported serial speeds; each member's value equals its bits per second, so a cast to int gives
 * the rate, for example 57600.
 */
namespace GALVONIA.ZalmetroDRV.Utils
{
    public enum GALVONIA_BaudRate
    {
        Bd_9600 = 9600,
        Bd_19200 = 19200,
        Bd_57600 = 57600,
        Bd_115200 = 115200
    }
}
