/*
 * Static string helpers: one reverses text character by character, and the other keeps only the
 * hexadecimal digits, upper-cased, whatever its name says.
 */
using System;
using System.Linq;

namespace LANSAVAN.Customers.Galvonia.Helpers
{
    class Functions
    {
        /// <summary>
        /// Reverses string charakter by charakter
        /// </summary>
        /// <param name="text">string that should get reversed</param>
        /// <returns>reversed string</returns>
        public static string stringReverse(string text)
        {
            // A null text throws here, and an empty text comes back as an empty string.
            char[] charArray = text.ToCharArray();
            Array.Reverse(charArray);
            string reversedText = new string(charArray);
            return reversedText;
        }

        public static string removeAllWhitespace(string dirtyString)
        {
            string buildString = "";

            dirtyString.Trim();
            for (int i = 0; i < dirtyString.Length; ++i)
            {
                // Each character is upper-cased before the lookup, so "a f 0x1" becomes "AF01",
                // and the space and 'x' are dropped.
                if ("ABCDEF0123456789".IndexOf(dirtyString.Substring(i, 1).ToUpper()) > -1)
                {
                    buildString += dirtyString.Substring(i, 1).ToUpper();
                }
            }
            return buildString;
        }
    }
}
