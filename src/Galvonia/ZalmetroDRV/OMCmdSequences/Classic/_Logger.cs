/*
 * Defines a print-text command whose payload is the text encoded as bytes, using either the system
 * default encoding or a caller-supplied one.
 */
namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    using System;
    using NLog;

    internal class PrintText : ZalmetroDRV.ProtocolLayer.CommandImpl
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.PrintText");

        /// <summary>
        /// Leaves RawData unset.
        /// </summary>
        public PrintText()
        {
        }

        /// <summary>
        /// Prints a text with the default codepage.
        /// </summary>
        public PrintText(string text)
        {
            // The 237 limit is checked on the string's character count before encoding. Longer
            // text is logged and rejected with ArgumentOutOfRangeException.
            if (text.Length > 237)
            {
                string str = "The maximum text length is 237 character. Your text have a length of " +
                             text.Length.ToString() + " character.";
                _logger.Error(str);
                throw new ArgumentOutOfRangeException("Text length", str);
            }
            RawData = System.Text.Encoding.Default.GetBytes(text);

        }

        /// <summary>
        /// Prints a text using a user defined codepage.
        /// </summary>
        /// <param name="encoding">Encoding to be used to print the text.</param>
        public PrintText(string text, System.Text.Encoding encoding)
        {

            if (text.Length > 237)
            {
                string str = "The maximum text length is 237 character. Your text have a length of " +
                             text.Length.ToString() + " character.";
                _logger.Error(str);
                throw new ArgumentOutOfRangeException("Text length", str);
            }
            // Here the caller chooses the encoding, so the byte count of RawData depends on it.
            RawData = encoding.GetBytes(text);

        }

    }

}
