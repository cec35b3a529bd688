/*
 * Byte codes for the two font types: normal, and normal external.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BeltPrinterFontType : byte
    {
        NormalSizeCharacters = 1,
        NormalSizeExternalCharacters = 8,
    }
}
