using System.Text;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.BeltPrinter
{
    /// <summary>
    /// Commands for the belt printer of a classic device, sent over its Bluetooth link.
    /// </summary>
    internal interface IBeltPrinterCommands
    {
        ICommand Open();

        ICommand ClearBuffer();

        ICommand PaperFeed(int increments);

        ICommand PrintOutJob(string infoText, string buttonText, Encoding encoding);

        ICommand PrintStoredImage(int leftBorder, int imageNr);

        ICommand PrintText(string text, Encoding encoding);
    }
}
