/*
 * Turns byte content into text, either by decoding a memory stream with a given encoding (UTF-8 by
 * default) or by rendering bytes as uppercase two-digit hexadecimal pairs joined by a separator.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace GALVONIA.Text
{
    internal class Convert
    {
        static public string ToText(MemoryStream memStream)
        {
            return ToText(memStream, Encoding.UTF8);
        }
        static public string ToText(MemoryStream memStream, Encoding enc)
        {
            // Reads up to the stream's total length from the current position into a buffer of
            // that size, then decodes the whole buffer.
            byte[] data = new byte[memStream.Length];
            memStream.Read(data, 0, (int)memStream.Length);
            return enc.GetString(data, 0, data.Length);
        }

        static public string ToAsciiHex(MemoryStream memStream)
        {
            // Reads from the current position to the end; like the list overloads, it separates
            // digit pairs with single spaces.
            StringBuilder sb = new StringBuilder((int)memStream.Length * 3);
            bool separatorIsSet = false;
            while (true)
            {
                int b = memStream.ReadByte();
                if (b > -1)
                {
                    if (separatorIsSet == true)
                    {
                        sb.Append(' ');
                    }
                    separatorIsSet = true;
                    // Format "X" gives a single digit for values below 16, so a zero is prepended:
                    // 10 becomes "A" and then "0A".
                    string hex = b.ToString("X");
                    if (hex.Length < 2) sb.Append('0');
                    sb.Append(hex);
                }
                else break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends each pair followed by the separator, then cuts the last character, so [0x1B,
        /// 0xB8] with ' ' becomes "1B B8 " and then "1B B8". An empty list returns early, before
        /// the cut could go negative.
        /// </summary>
        static public string ToAsciiHex(IList<byte> data, char seperator)
        {
            StringBuilder sb = new StringBuilder(data.Count * 3);
            foreach (byte b in data)
            {
                sb.Append(b.ToString("X2"));
                sb.Append(seperator);
            }
            if (sb.Length == 0) return string.Empty;
            return sb.ToString(0, sb.Length - 1);

        }

        static public string ToAsciiHex(IList<byte> data)
        {
            return ToAsciiHex(data, ' ');
        }

    }
}
