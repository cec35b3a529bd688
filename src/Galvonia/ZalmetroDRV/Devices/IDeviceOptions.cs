/*
 * Read-write flags for the optional hardware a device has: Bluetooth, order card, magnetic card
 * reader, ISO and Legic transponders, and barcode scanner.
 */
namespace GALVONIA.ZalmetroDRV.Devices
{
    internal interface IDeviceOptions
    {
        bool BluetoothAvailable { get; set; }
        bool OrderCardAvailable { get; set; }
        bool MagneticCardReaderAvailable { get; set; }
        bool ISOTransponderAvailable { get; set; } 
        bool LegicTransponderAvailable { get; set; }
        bool BarcodeScannerAvailable { get; set; }
    }
}
