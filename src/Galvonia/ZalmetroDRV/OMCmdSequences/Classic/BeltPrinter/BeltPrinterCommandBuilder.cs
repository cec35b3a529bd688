using System;
using System.Text;
using GALVONIA.ZalmetroDRV.Utils;
// The printer's modes, sizes, font types and rotations are the ones the Hermes belt printer sends.
using PaperMode = GALVONIA.ZalmetroDRV.Hermes.Bluetooth.PrintMode;
using TextSize = GALVONIA.ZalmetroDRV.Hermes.Bluetooth.BeltPrinterFontSize;
using Font = GALVONIA.ZalmetroDRV.Hermes.Bluetooth.BeltPrinterFontType;
using Rotation = GALVONIA.ZalmetroDRV.Hermes.Bluetooth.BeltPrinterFontRotation;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.BeltPrinter
{
    /// <summary>
    /// Wrapper for a ICommandBuilder to add Hermes commands
    /// </summary>
    internal class BeltPrinterCommandBuilder : IBeltPrinterCommands
    {
        CommandBuilder _baseCmdBuilder;
        internal BeltPrinterCommandBuilder(CommandBuilder baseCmdBuilder)
        {

            _baseCmdBuilder = baseCmdBuilder;
        }


        protected void CommandCreated(ICommand cmd)
        {
            _baseCmdBuilder.CommandCreated(cmd);
        }

        /// <summary>
        /// Sends the given data directly over a radio network.
        /// </summary>
        /// <param name="data">The data.</param>
        protected ICommand SendSequence(byte[] data)
        {
            return _baseCmdBuilder.SendSequence(data);
        }




        /// <summary>
        /// Opens the connection to the printer-module of the Hermes 915
        /// </summary>
        /// <returns>An AckNackCommand indicating successful completion of the operation.</returns>
        public ICommand Open()
        {
            // The layout is ESC, a command byte, then a status pair and a data pair.
            byte[] data = new byte[6];
            data[0] = 0x1b;
            data[1] = 0xAE;
            //status
            data[2] = 0;
            data[3] = 0x2;
            //data
            data[4] = 0;
            data[5] = 0;
            return SendSequence(data);
        }

        /// <summary>
        /// Throws away all content from the printer buffer.
        /// </summary>
        /// <returns>An AckNackCommand indicating successful completion of the operation.</returns>
        public ICommand ClearBuffer()
        {
            byte[] data = new byte[4];
            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 1;
            data[3] = 0;

            return SendSequence(data);
        }

        /// <summary>
        /// This function lets the label feeder feed to marker and then moves it the specified number of increments forward.
        /// </summary>
        /// <param name="feedAfterMarker">The number of increments the paper gets pulled forward after the marker has been sensed.</param>
        /// <returns>An AckNackCommand indicating successful completion of the operation.</returns>
        public ICommand MarkerFeed(int feedAfterMarker)
        {
            byte[] data = new byte[6];

            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 34;
            data[3] = 2;

            // The value is packed little-endian into 16 bits. For example 300 gives 0x2C, 0x01.
            // Bits above 16 are dropped.
            data[4] = (byte)(feedAfterMarker & 0xFF);
            data[5] = (byte)((feedAfterMarker & 0xFF00) >> 8);

            return SendSequence(data);
        }

        /// <summary>
        /// This function lets the label feeder move the specified number of increments forward.
        /// </summary>
        /// <param name="increments">The increments.</param>
        public ICommand PaperFeed(int increments)
        {
            byte[] data = new byte[6]; ;

            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 27;
            data[3] = 2;

            data[4] = (byte)(increments & 0xFF);
            data[5] = (byte)((increments & 0xFF00) >> 8);

            return SendSequence(data);
        }

        /// <summary>
        /// This command defines the paper feed, print modes and offset distance.
        /// </summary>
        /// <param name="paperMode">The paper mode (label or receipt)</param>
        /// <param name="feedDistanceFromMarker">The feed distance from marker.</param>
        /// <returns>An AckNackCommand indicating successful completion of the operation.</returns>
        public ICommand PrintModeSetup(PaperMode paperMode, int feedDistanceFromMarker)
        {
            byte[] data = new byte[12];

            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 9;
            data[3] = 8;

            data[4] = (byte)paperMode;
            data[5] = 00;

            // Only the low byte is sent, so 300 becomes 44.
            data[6] = (byte)feedDistanceFromMarker;

            data[7] = 0;
            data[8] = 0;
            data[9] = 0;

            data[10] = 0;
            data[11] = 0;

            return SendSequence(data);
        }

        /// <summary>
        /// This is the most important print function. It selects the specified fonts and prints the given text strings to the label or receipt.
        /// </summary>
        /// <param name="infoText">The text message that should be printed.</param>
        /// <param name="buttonText">The text messages that should be printed on the keys of the printer module.</param>
        /// <param name="encoding">The encoding of the message text.</param>
        /// <returns>An AckNackCommand indicating successful completion of the operation.</returns>
        public ICommand PrintOutJob(string infoText, string buttonText, System.Text.Encoding encoding)
        {
            // Length is worked out from the encoded byte counts. A total over 255 does not fit
            // the length byte and is rejected.
            int len = encoding.GetByteCount(infoText) + encoding.GetByteCount(buttonText) + 2;
            if (len > 255)
            {
                string error = string.Format("The maximum job length is {0} bytes. Your job had a length of {1} bytes.", 255, len);
                _logger.Error(error);
                throw new ArgumentOutOfRangeException("Text length", error);
            }
            byte[] data = new byte[len + 4];
            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 2;
            data[3] = (byte)len;

            byte[] codedInfoText = encoding.GetBytes(infoText);
            codedInfoText.CopyTo(data, 4);
            int pos = 4 + codedInfoText.Length;
            // Info text and button text are each terminated by a zero byte.
            data[pos++] = 0;

            byte[] codedButtonText = encoding.GetBytes(buttonText);
            codedButtonText.CopyTo(data, pos);
            data[pos + codedButtonText.Length] = 0;

            return SendSequence(data);
        }

        /// <summary>
        /// This function is used to print a previously stored bitmap from flash or RAM.
        /// </summary>
        /// <param name="leftBorder">The left border.</param>
        /// <param name="imageNr">The image number which should be printed.</param>
        public ICommand PrintStoredImage(int leftBorder, int imageNr)
        {
            byte[] data = new byte[10];
            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 25;
            data[3] = 6;
            data[4] = 0;
            data[5] = (byte)(leftBorder & 0xFF);
            data[6] = (byte)((leftBorder & 0xFF00) >> 8);
            data[7] = 0;
            data[8] = 0;
            data[9] = (byte)imageNr;

            return SendSequence(data);
        }

        /// <summary>
        /// Sends the code to display the specified text. A newline character can be omitted if the same text should be displayed twice in a row.
        /// </summary>
        /// <param name="text">The text to print.</param>
        /// <param name="encoding">The encoding of the message text.</param>
        /// <returns>An AckNackCommand indicating successful completion of the operation.</returns>
        /// <exception cref="ArgumentOutOfRangeException">thrown if the string was longer than 238 characters including 4 control characters.</exception>
        public ICommand PrintText(string text, System.Text.Encoding encoding)
        {
            // The buffer is sized from the encoded byte count.
            byte[] data = new byte[encoding.GetByteCount(text) + 4];
            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 3;
            data[3] = (byte)(data.Length - 4);

            byte[] codedText = encoding.GetBytes(text);
            codedText.CopyTo(data, 4);

            // The limit covers the 4 header bytes, so the text itself may be up to 234 bytes.
            if (data.Length > 238)
            {
                string error = string.Format("The maximum text length is {0} character. Your text had a length of {1} character.", 238, data.Length);
                _logger.Error(error);
                throw new ArgumentOutOfRangeException("Text length", error);
            }

            return SendSequence(data);
        }

        /// <summary>
        /// This function loads the data from the specified flash file to the buffer.
        /// </summary>
        /// <param name="staticFile">true for static files, false for dynamic files</param>
        /// <param name="fileName">the name of the file to be loaded. The name must contain exactly 4 characters.</param>
        /// <returns>ReadBufferAck command object</returns>
        public ICommand ReadBuffer(bool staticFile, string fileName)
        {
            byte[] data = new byte[9];
            data[0] = 0x1B;
            data[1] = 0xAF;
            data[2] = 0x81;
            // The length byte counts the file-type byte plus the name. Names shorter than 4 chars
            // throw in Substring, and longer names are cut to 4 while this byte still counts the
            // full length.
            data[3] = (byte)(fileName.Length + 1);
            // no extended files
            data[4] = (byte)(staticFile ? 0 : 1);

            byte[] name = System.Text.Encoding.ASCII.GetBytes(fileName.Substring(0, 4));
            name.CopyTo(data, 5);

            return SendSequence(data);
        }

        /// <summary>
        /// Defines the available fonts.
        /// </summary>
        /// <param name="leftBorder">The left border of the text.</param>
        /// <param name="textWith">Width of the text.</param>
        /// <param name="textHeight">Height of the text.</param>
        /// <param name="fontType">Type of the font.</param>
        /// <param name="rotation">The text rotation.</param>
        /// <param name="spacingDonts">The spacing donts.</param>
        public ICommand SelectFont(int leftBorder, TextSize textWith, TextSize textHeight, Font fontType, Rotation rotation, int spacingDonts)
        {
            byte[] data = new byte[14];
            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 5;
            data[3] = 0xa;
            data[4] = (byte)(leftBorder & 0xFF);
            data[5] = (byte)((leftBorder & 0xFF00) >> 8);
            data[6] = 0;
            data[7] = 0;
            data[8] = (byte)textWith;
            data[9] = (byte)textHeight;
            data[10] = (byte)fontType;
            data[11] = (byte)rotation;
            data[12] = (byte)spacingDonts;
            data[13] = 0;

            return SendSequence(data);
        }

        /// <summary>
        /// Sets the tabulators and activates them if there tab positions specified
        /// </summary>
        /// <param name="tabPositions">The tab position in dots</param>
        /// <returns>command that represents the command sequence</returns>
        public ICommand SetTabs(params int[] tabPositions)
        {
            // At most 10 tabs are allowed. Each position is truncated to one byte, so positions
            // above 255 wrap.
            if (tabPositions.Length > 10)
                throw new System.ArgumentOutOfRangeException("you can only specify up to 10 tab positions for the belt printer");

            byte[] data = new byte[tabPositions.Length + 4];
            data[0] = 0x1b;
            data[1] = 0xAF;
            data[2] = 131;
            data[3] = (byte)tabPositions.Length;

            for (int i = 0; i < tabPositions.Length; i++)
                data[i + 4] = (byte)tabPositions[i];

            return SendSequence(data);
        }


        /// <summary>
        /// This function writes the data from the buffer to the specified flash file.
        /// </summary>
        /// <param name="staticFile">true for static files, false for dynamic files</param>
        /// <param name="fileName">the name of the file to be loaded. The name must contain exactly 4 characters.</param>
        /// <returns>WriteBufferAck command object</returns>
        public ICommand WriteBuffer(bool staticFile, string fileName)
        {
            byte[] data = new byte[9];
            data[0] = 0x1B;
            data[1] = 0xAF;
            data[2] = 0x82;
            // Uses the same name rules and the same length-byte behaviour as ReadBuffer.
            data[3] = (byte)(fileName.Length + 1);
            // no extended files
            data[4] = (byte)(staticFile ? 0 : 1);

            byte[] name = System.Text.Encoding.ASCII.GetBytes(fileName.Substring(0, 4));
            name.CopyTo(data, 5);

            return SendSequence(data);
        }

        #region Implementation variables
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.BeltPrinter.BeltPrinterCommandBuilder");
        #endregion
    }
}
