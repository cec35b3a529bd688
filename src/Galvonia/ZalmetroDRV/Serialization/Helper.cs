/*
 * Renders a byte list as text in which each byte becomes a space plus two uppercase hex digits, so
 * 0x0A, 0xFF give " 0A FF".
 */
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.ZalmetroDRV.Serialization
{
    internal class Helper
    {
        public static string Bytes2HexString(IList<byte> data)
        {
            StringBuilder sb = new StringBuilder(data.Count * 3);
            for (int i = 0; i < data.Count; i++)
            {
                StringBuilder dataByteStr = new StringBuilder(4);
                dataByteStr.Append(' ');
                dataByteStr.Append(data[i].ToString("X"));
                // A single hex digit leaves length 2, so a '0' goes in after the space.
                if (dataByteStr.Length == 2)
                    dataByteStr.Insert(1, new char[] { '0' });
                sb.Append(dataByteStr.ToString());
            }
            return sb.ToString();
        }
    }
}
