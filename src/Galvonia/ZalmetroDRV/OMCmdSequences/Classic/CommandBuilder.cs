using System.Text;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Files;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.List;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Legic;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IsoTXP;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.BeltPrinter;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// Builds the command sequences of the classic devices (DON, LEO, LEO2, MAX, OMT). Each method adds
    /// one command to CommandList; the device sends the list with its next Transmit.
    /// </summary>
    /// <remarks>
    /// Bytes of each command (ESC = 0x1B; text in Encoding.Default, as PrintText; numbers one byte each,
    /// booleans 1 or 0). The layouts of the first group are those of the raw screens in the states (font
    /// viewers, font file menus) and, for MessageBox, of ZaldaVo's message box datagram; the rest is chosen here.
    /// <code>
    /// SendSequence(bytes)            the bytes as they are
    /// PrintText(text)                text
    /// ClearScreen()                  ESC 'C'                       (0x43)
    /// SelectFont(font)               ESC 'J' font                  (0x4A)
    /// Locate(x, y, orientation)      ESC 'P' orientation x y       (0x50; Text 0, Graphic 1)
    /// TouchButton(text, id, enabled) ESC 0x8E mode id 0x18 text 0  (mode chosen: 3 if enabled, else 2)
    /// TouchEnable()                  ESC 0x94
    /// GetString()                    ESC 'U' 0xFF 0xFF 0           (0x55)
    /// MessageBox(caption, text)      ESC 0x92 0 caption 0 text 0
    /// -- chosen --
    /// GetString(maxLength, echo, timeout, autoReturn, mode)
    ///                                ESC 'u' maxLength echo timeout autoReturn mode   (0x75)
    /// GetKeybordBuffer()             ESC 'K'                       (0x4B)
    /// GetStringMode()                ESC 'M'                       (0x4D)
    /// TransparentKeyMode()           ESC 'T'                       (0x54)
    /// EnablePowerOff()               ESC 'O'                       (0x4F)
    /// TouchReset()                   ESC 0x95
    /// SetWindow(x, y, width, height) ESC 'W' x y width height      (0x57)
    /// FontProperty(11 arguments)     ESC 'F' and the 11 arguments in order (0x46)
    /// </code>
    /// Other code sends its own sequences through SendSequence: the belt printer ESC 0xAE/0xAF
    /// (BeltPrinterCommandBuilder), save sequence blocks ESC 0xB8 (SaveSquenceBlock), firmware ESC 0xFB/0xFC/0xFD
    /// (ZaldaVo), font download ESC 0x9A, backlight ESC 0x97 and the menu frame ESC 'B', ESC 'X' (States).
    /// </remarks>
    internal class CommandBuilder : CommandBuilderBase, IDonCommands, ILeoCommands, ILeo2Commands, IMaxCommands, IOmtCommands
    {
        private const byte ESC = 0x1B;

        public IFileCommands File { get; set; }

        public IListCommands List { get; set; }

        public ILegicCommands Legic { get; set; }

        public IIsoTxpCommands IsoTxp { get; set; }

        public IBeltPrinterCommands BeltPrinter { get; set; }

        public IDrawingCommands Drawing { get; set; }

        IDrawingCommands20 IDonCommands.Drawing
        {
            get { return (IDrawingCommands20)Drawing; }
            set { Drawing = value; }
        }

        public ICommand PrintText(string text)
        {
            ICommand cmd = new PrintText(text);
            CommandCreated(cmd);
            return cmd;
        }

        public ICommand ClearScreen()
        {
            return SendSequence(new byte[] { ESC, (byte)'C' });
        }

        public ICommand SelectFont(int font)
        {
            return SendSequence(new byte[] { ESC, (byte)'J', (byte)font });
        }

        public ICommand Locate(int x, int y, Orientation orientation)
        {
            return SendSequence(new byte[] { ESC, (byte)'P', (byte)orientation, (byte)x, (byte)y });
        }

        public ICommand TouchButton(string text, int id, bool enabled)
        {
            return SendSequence(WithText(new byte[] { ESC, 0x8E, (byte)(enabled ? 3 : 2), (byte)id, 0x18 }, text));
        }

        public ICommand TouchEnable()
        {
            return SendSequence(new byte[] { ESC, 0x94 });
        }

        public ICommand GetString()
        {
            return SendSequence(new byte[] { ESC, (byte)'U', 0xFF, 0xFF, 0 });
        }

        public ICommand MessageBox(string caption, string text)
        {
            return SendSequence(WithText(WithText(new byte[] { ESC, 0x92, 0 }, caption), text));
        }

        public ICommand GetString(int maxLength, bool echo, int timeout, bool autoReturn, int mode)
        {
            return SendSequence(new byte[] { ESC, (byte)'u', (byte)maxLength, Flag(echo), (byte)timeout, Flag(autoReturn), (byte)mode });
        }

        public ICommand GetKeybordBuffer()
        {
            return SendSequence(new byte[] { ESC, (byte)'K' });
        }

        public ICommand GetStringMode()
        {
            return SendSequence(new byte[] { ESC, (byte)'M' });
        }

        public ICommand TransparentKeyMode()
        {
            return SendSequence(new byte[] { ESC, (byte)'T' });
        }

        public ICommand EnablePowerOff()
        {
            return SendSequence(new byte[] { ESC, (byte)'O' });
        }

        public ICommand TouchReset()
        {
            return SendSequence(new byte[] { ESC, 0x95 });
        }

        public ICommand SetWindow(int x, int y, int width, int height)
        {
            return SendSequence(new byte[] { ESC, (byte)'W', (byte)x, (byte)y, (byte)width, (byte)height });
        }

        public ICommand FontProperty(int font, int rotation, int spacing, bool enlarged, int scale, int widthScale, int heightScale,
                                     bool bold, bool italic, bool underline, bool inverse)
        {
            return SendSequence(new byte[] { ESC, (byte)'F', (byte)font, (byte)rotation, (byte)spacing, Flag(enlarged), (byte)scale,
                                             (byte)widthScale, (byte)heightScale, Flag(bold), Flag(italic), Flag(underline), Flag(inverse) });
        }

        private static byte Flag(bool value)
        {
            return (byte)(value ? 1 : 0);
        }

        /// <summary>
        /// The head, then the text and a closing 0.
        /// </summary>
        private static byte[] WithText(byte[] head, string text)
        {
            byte[] coded = Encoding.Default.GetBytes(text);
            byte[] data = new byte[head.Length + coded.Length + 1];
            head.CopyTo(data, 0);
            coded.CopyTo(data, head.Length);
            return data;
        }
    }
}
