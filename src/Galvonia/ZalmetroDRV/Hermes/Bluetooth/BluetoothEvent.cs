/*
 * Bluetooth event code 2 signals that a device list was received.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BluetoothEvent
    {
        BluetoothDeviceListReceived = 2
    }
}
