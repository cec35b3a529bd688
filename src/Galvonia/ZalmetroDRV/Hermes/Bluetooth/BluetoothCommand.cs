/*
 * Bluetooth commands that fetch the service list or enable printer progress.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BluetoothCommand
    {
        GetBluetoothServiceList = 0x01,
        EnablePrinterProgress = 0x02
    }
}
