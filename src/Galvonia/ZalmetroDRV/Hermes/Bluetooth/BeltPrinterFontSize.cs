/*
 * Byte scale codes 1 to 8 in half-character steps; for example, 2 is same scale and 4 is two
 * characters.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BeltPrinterFontSize : byte
    {
        HalfCharacter = 1,
        SameScale = 2,
        OneAndHalfCharacter = 3,
        TwoCharacters = 4,
        TwoAndHalfCharacters = 5,
        ThreeCharacters = 6,
        ThreeAndHalfCharacters = 7,
        FourCharacters = 8
    }
}
