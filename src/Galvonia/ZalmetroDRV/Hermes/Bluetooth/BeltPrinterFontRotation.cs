/*
 * Byte codes 0 to 3 that select font rotation in 90-degree steps.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BeltPrinterFontRotation : byte
    {
        NoRotation = 0,
        Degrees90 = 1,
        Degrees180 = 2,
        Degrees270 = 3
    }
}
