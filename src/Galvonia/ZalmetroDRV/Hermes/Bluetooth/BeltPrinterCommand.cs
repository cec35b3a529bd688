/*
 * Byte opcodes for belt printer commands. Printing and feeding use sparse low values, while tabs,
 * bitmap download, codepage and link timeout use a separate high range starting at 0x83.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal enum BeltPrinterCommand : byte
    {
        ClearBuffer = 1,

        PrintOutJob = 2,

        PrintText = 3,

        SelectFont = 5,

        PrintModeSetup = 9,

        MarkerFeed = 22,

        PrintStoredImage = 25,

        PaperFeed = 27,

        SetTabs = 0x83,

        DownloadBitmapImage = 0x85,

        SetCodepage = 0x86,

        SetBTLinkReleaseTimeout = 0x87
    }
}
