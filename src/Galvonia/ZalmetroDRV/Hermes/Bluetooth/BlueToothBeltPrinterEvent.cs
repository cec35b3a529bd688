/*
 * Event codes for print-job responses (0x02) and general errors (0x03).
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BlueToothBeltPrinterEvent
    {
        PrintOutJobResponse = 0x02,
        GeneralErrorReponse = 0x03
    }
}
