/*
 * Bluetooth service that exposes only its service type, such as belt printer.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal interface IBTService
    {
        BTServiceType BTServiceType { get; }
    }
}
