/*
 * Builds the raw byte sequence for each belt printer command: the first byte selects the command
 * and the following bytes carry its parameters in a fixed order. The methods only encode and keep
 * no state. BeltPrinterCommands passes each returned list to AddPrinterCommand, which rejects
 * lists over 255 bytes and packs several lists into one OMBT command of at most 231 payload bytes.
 * For example, MarkerFeed(4) yields 22, 4. Range checks for image numbers happen in the caller,
 * while the tab count is checked here.
 */
using System;
using System.Collections.Generic;
using GALVONIA.Hermes.Basic;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Klasse, welche die Kodierer vom Hermes-Protokoll zum Beltprinter auf die verschiedenen Befehle enthält
    /// </summary>
    static class BeltprinterCommandBuilder
    {
        /// <summary>
        /// SetTabs throws once this is exceeded and does not drop the extra values, so an
        /// 11-element array never reaches the printer.
        /// </summary>
        const int MAX_NUMBER_TABS = 10;


        internal static List<byte> ClearBuffer()
        {
            return new List<byte>() { 1 };
        }

        internal static List<byte> MarkerFeed(byte distance)
        {
            return new List<byte>() { 22, distance };
        }

        internal static List<byte> PaperFeed(short distance)
        {
            List<byte> lst = new List<byte>();
            lst.Add(27);

            // The distance is encoded by FromToBytes.Int16ToBytes, the same helper used for the
            // positions in PrintStoredImage and SelectFont, so all short parameters share one byte
            // layout.
            lst.AddRange(FromToBytes.Int16ToBytes(distance));
            return lst;
        }

        internal static List<byte> PrintModeSetup(PrintMode mode, byte distance)
        {
            return new List<byte>() { 9, (byte)mode, distance };
        }

        internal static List<byte> PrintOutJob()
        {
            return new List<byte>() { 2 };
        }

        internal static List<byte> PrintStoredImage(short xPos, short yPos, int imageNo)
        {
            List<byte> lst = new List<byte>();
            lst.Add(25);

            lst.AddRange(FromToBytes.Int16ToBytes(xPos));
            lst.AddRange(FromToBytes.Int16ToBytes(yPos));
            // The cast keeps only the low byte, so the 1-or-2 check in
            // BeltPrinterCommands.PrintStoredImage is what keeps this value meaningful.
            lst.Add((byte)imageNo);

            return lst;
        }

        internal static List<byte> PrintText(string text)
        {
            List<byte> lst = new List<byte>();
            lst.Add(3);
            lst.AddRange(FromToBytes.StringToBytes(text));
            return lst;
        }

        internal static List<byte> SelectFont(short xPos, short yPos, BeltPrinterFontSize width, BeltPrinterFontSize height, BeltPrinterFontType fontType, BeltPrinterFontRotation rotation, byte spacing)
        {
            List<byte> lst = new List<byte>();
            lst.Add(5);

            lst.AddRange(FromToBytes.Int16ToBytes(xPos));
            lst.AddRange(FromToBytes.Int16ToBytes(yPos));

            lst.Add((byte)width);
            lst.Add((byte)height);
            // Written as passed in; both SelectFont overloads in BeltPrinterCommands pass
            // NormalSizeExternalCharacters, whatever the caller chose.
            lst.Add((byte)fontType);
            lst.Add((byte)rotation);
            lst.Add(spacing);

            return lst;
        }

        internal static List<byte> SetBTLinkReleaseTimeout(bool on)
        {
            // true is sent as 1 and false as 0.
            return new List<byte>() { 135, (byte)(on ? 1 : 0) };
        }

        internal static List<byte> SetTabs(byte[] tabs)
        {
            if (tabs.Length > MAX_NUMBER_TABS)
                throw new ArgumentException("Cannot send more than " + MAX_NUMBER_TABS + " tabs to printer!");

            List<byte> lst = new List<byte>();
            lst.Add(131);
            // A count byte precedes the tab values. For example, {40, 80} becomes 131, 2, 40, 80,
            // and an empty array becomes 131, 0.
            lst.Add((byte)(tabs.Length));
            lst.AddRange(tabs);
            return lst;
        }

        internal static List<byte> SetCodepage(BeltPrinterCodepage codepage)
        {
            return new List<byte>() { 134, (byte)codepage };
        }

        internal static List<byte> DownloadBitmapImage(string remoteFile, int imageIndex)
        {
            List<byte> lst = new List<byte>();
            lst.Add(133);
            // This is the 1-based image number; the caller looked up the remote file with imageNo
            // - 1.
            lst.Add((byte)imageIndex);
            // The path length is not limited here; a list over 255 bytes in total is rejected
            // later by AddPrinterCommand.
            lst.AddRange(FromToBytes.StringToBytes(remoteFile));
            return lst;
        }
    }
}
