/*
 * Belt printer Bluetooth commands, of which Send (value 0x01) is the only one.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BluetoothBeltPrinterCommand
    {
        Send = 0x01
    }
}
