/*
 * Device service subsystems numbered 1 to 4, from status bar to battery.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum DeviceSubsystem
    {
        StatusBar = 1,
        MSR = 2,
        NFC = 3,
        Battery = 4
    }
}
