/*
 * Print modes; 0x82 is 0x02 with the high bit 0x80 also set.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum PrintMode : int
    {
        NoPaperFeedPaperWithoutMarker = 0x00,

        PaperFeedAtPowerOnAndOpenClosePaperWithMarker = 0x02,

        PaperFeedAtOpenClosePaperWithMarker = 0x82
    }
}
