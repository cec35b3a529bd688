using System;
using System.Runtime.InteropServices;
using System.Security;

namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal partial class SecureByteArray
    {
        /// <summary>
        /// Joins the two nibbles of the byte at index; the plain copies of the strings are
        /// cleared and freed at once.
        /// </summary>
        private byte GetSecureByte(int index)
        {
            return (byte)(GetSecureChar(_ss1, index) | (GetSecureChar(_ss2, index) << 4));
        }

        private static int GetSecureChar(SecureString s, int index)
        {
            IntPtr p = Marshal.SecureStringToGlobalAllocUnicode(s);
            try
            {
                return Marshal.ReadInt16(p, index * 2);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(p);
            }
        }
    }
}
