/*
 * Static byte helpers. They split a 16-bit value into its high and low bytes, compare byte arrays
 * either whole or by prefix, and set or test bit masks in a byte through extension methods.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Utils
{
    [CLSCompliant(false)]
    static class ByteUtils
    {
        public static byte HighByte(UInt16 x)
        {
            // Masking keeps only the upper byte before the shift, so 0x1234 yields 0x12.
            return (byte) ((x & 0xFF00) >> 8);
        }

        public static byte LowByte(UInt16 x)
        {
            return (byte)(x & 0x00FF);
        }

        public static bool AreByteArraysIdentic(byte[] ba1, byte[] ba2)
        {
            // Arrays of different length are never identical, so the element loop runs only when
            // the lengths match.
            bool _areSame = (ba1.Length == ba2.Length);

            if (_areSame)
            {
                for (int i = 0; i < ba1.Length; i++)
                {            
                    if (ba1[i] != ba2[i])
                    {
                        _areSame = false;
                        break;
                    }
                }
            }

            return _areSame;
        }


        public static bool IsFirstArrayPrefixOfSecond(byte[] matchData, byte[] data)
        {
            bool _areSame = true;

            // A pattern longer than the data cannot be its prefix, and an empty matchData matches
            // any data.
            if (matchData.Length > data.Length)
                return false;
            
            for (int i = 0; i < matchData.Length; i++)
            {            
                if (matchData[i] != data[i])
                {
                    _areSame = false;
                    break;
                }
            }

            return _areSame;
        }

        public static byte SetFlag(this byte flagByte, byte mask, bool value)
        {
            return (value ? (byte)(flagByte | mask) : (byte)(flagByte & ~mask));
        }

        public static bool GetFlag(this byte flagByte, byte mask)
        {
            // True only when every bit of the mask is set, so flag 0x05 with mask 0x03 gives
            // false.
            return ((flagByte & mask) == mask);
        }
    }
}
