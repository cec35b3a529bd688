using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;

namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    /// <summary>
    /// Provides Indexer to an array of bytes, the bytes are being stored in two SecureStrings
    /// </summary>
    internal partial class SecureByteArray : IDisposable, IEnumerable<byte>
    {
        /// <summary>
        /// the lower 4 bits (0x0f) of the bytes in the array are stored in _ss1
        /// </summary>
        private SecureString _ss1 = null;
       
        /// <summary>
        /// the upper 4 bits (0xf0) of the bytes in the array are stored in _ss2
        /// </summary>
        private SecureString _ss2 = null;
    
        /// <summary>
        /// Constructs an array of length filled with zeroes 
        /// </summary>
        /// <param name="length">length of the byte array</param>
        public SecureByteArray(int length)
        {
            // Each byte is split into two nibbles held in separate secure strings, so neither
            // string alone holds the full value.
            _ss1 = new SecureString();
            _ss2 = new SecureString();
            for (int i = 0; i < length; i++)
            {
                _ss1.AppendChar('\0');
                _ss2.AppendChar('\0');
            }
        }

        /// <summary>
        /// Copy the bytes from an array
        /// </summary>
        /// <param name="bytes">The bytes to copy</param>
        /// <param name="setToZero">Set bytes in bytes to 0;</param>
        public SecureByteArray(IList<byte>bytes, bool setToZero) :
            this(bytes.Count)
        {
            // Each source byte is cleared right after it is copied when setToZero is set, so the
            // plain copy is wiped step by step.
            for (int i = 0; i < bytes.Count; i++)
            {
                SetByte(i, bytes[i]);
                if (setToZero) bytes[i] = 0;
            }
        }

        /// <summary>
        /// Keeps the source array unchanged.
        /// </summary>
        [Obsolete("Use SecureByteArray(IList<Byte>, Bool) instead")]
        public SecureByteArray(byte[] bytes) :
            this((IList<byte>)bytes, false)
        { }

        /// <summary>
        /// Copy the bytes from an array
        /// </summary>
        public SecureByteArray(SecureByteArray bytes) :
            this(bytes.Length) 
        {
            for (int i = 0; i < bytes.Length; i++)
                SetByte(i, bytes[i]);
        }

        /// <summary>
        /// Clears the caller's array after copying.
        /// </summary>
        [Obsolete("Use SecureByteArray(IList<Byte>, Bool) instead")]
        public SecureByteArray(ref byte[] bytes) :
            this((IList<byte>)bytes, true)
        { }

        /// <summary>
        /// Both secure strings must be disposed; after that every access fails.
        /// </summary>
        public void Dispose()
        {
            _ss1.Dispose();
            _ss2.Dispose();
        }

        /// <summary>
        /// Length of the Array
        /// </summary>
        public int Length { get { return _ss1.Length; } }


        /// <summary>
        /// Set the byte at index to the value b
        /// </summary>
        /// <param name="index">Index in the array to be changed</param>
        /// <param name="b">Value to assign</param>
        public void SetByte(int index, Byte b)
        {
            if (index < 0 || index >= Length)
                throw new ArgumentOutOfRangeException("index");
            // Example: 0xA7 is stored as low 0x07 in _ss1 and high 0x0A in _ss2.
            char low = (char)(b & 0xf);
            char high = (char)((b & 0xf0) >> 4);
            _ss1.SetAt(index, low);
            _ss2.SetAt(index, high);
        }

        /// <summary>
        /// Access a byte 
        /// </summary>
        public byte this[int index] { get { return GetByte(index); } set { SetByte(index, value); } }


        /// <summary>
        /// Reads a byte at position
        /// </summary>
        /// <param name="index">read pointer</param>
        /// <returns>the read byte</returns>
        public byte GetByte(int index)
        {
            if (index < 0 || index >= Length)
                throw new ArgumentOutOfRangeException("index");
            return GetSecureByte(index);

        }


        public IEnumerator<byte> GetEnumerator()
        {
            for (int i = 0; i < Length; i++)
                yield return GetByte(i);
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
