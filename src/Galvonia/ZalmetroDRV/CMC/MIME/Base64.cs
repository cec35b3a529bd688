/*
 * Decodes Base64 bytes held in an array segment into a new byte array, skipping whitespace between
 * characters. The reverse lookup table is built from the alphabet on the first Decode call. Each
 * group of four non-whitespace characters becomes up to three output bytes, or fewer when the
 * group ends in '=' padding.
 */
using System;




 

namespace GALVONIA.ZalmetroDRV.CMC.MIME

{
    class Base64

    {

        static string encMap = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

        static byte[] decMap = null;

        static void BuildTable()

        {

            decMap = new byte[256];

            for (int i = 0; i < encMap.Length; i++) decMap[encMap[i]] = (byte)i;

            // Padding maps to 0 so it adds nothing to the combined value in Decode, which then
            // leaves out the bytes the padding stands for.
            decMap['='] = 0; // for padding char

        }

        static byte GetNextByte(byte[] array, ref int ipos)

        {

            byte b;

            do

            {

                b = array[ipos++];

            }

            while (char.IsWhiteSpace((char)b));

            return b;

        }

        static bool TryGetNextByte(byte[] array, ref int ipos, int end, out byte b)

        {

            while (ipos < end)

            {

                b = array[ipos++];

                if (!char.IsWhiteSpace((char)b)) return true;

            }

            b = 0;

            return false;

        }

        public static ArraySegment<byte> Decode(ArraySegment<byte> data)

        {

            int k = 0;

            byte[] b = new byte[4];

            // Output is sized from the input length rounded down to a multiple of 4, so 8 input
            // bytes give room for 6 output bytes and a trailing partial group is ignored.
            int iChars = data.Count & ~3;

            if (decMap == null) BuildTable();

            // create destination array

            byte[] dest = new byte[(iChars / 4) * 3];

            int ipos = data.Offset;

            int end = data.Offset + data.Count;

            byte[] c = new byte[4];

            while (ipos < iChars + data.Offset)

            {

                // This loop takes care of input containing whitespace.

                int x;

                for (x = 0; x < 4; x++)

                {

                    if (!TryGetNextByte(data.Array, ref ipos, end, out c[x])) break;

                    b[x] = (byte)decMap[c[x]];

                }

                if (x < 4) break;

                // decode 4 bytes

                int n = b[0] << 18 |

                        b[1] << 12 |

                        b[2] << 6 |

                        b[3];

                // For example, 'TWE=' gives 19, 22, 4 and 0, so n = 0x4D6100; 0x4D and 0x61 are
                // written, and the third byte is skipped because c[3] is '='.
                dest[k++] = (byte)((n >> 16) & 0xFF);

                if (c[2] != (byte)'=')

                    dest[k++] = (byte)((n >> 8) & 0xFF);

                if (c[3] != (byte)'=')

                    dest[k++] = (byte)(n & 0xFF);

            }

            return new ArraySegment<byte>(dest, 0, k);

        }

    }

}
