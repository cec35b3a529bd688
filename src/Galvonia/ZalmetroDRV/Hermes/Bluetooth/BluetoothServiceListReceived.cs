/*
 * Parameterless callback for GetBTServices; the list itself is then read from BTServices.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal delegate void BluetoothServiceListReceived();
}
