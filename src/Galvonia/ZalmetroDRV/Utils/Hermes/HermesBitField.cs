using System;
using System.Text;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
    /// <summary>
    /// Class representation of the BITFIELD(X) datatype
    /// </summary>
    [CLSCompliant(false)]
    internal class HermesBitField
    {
        /// <summary>
        /// Maximum allowed size of a hermes BITFIELD dataitem
        /// </summary>
        public const int MaxSize = 4;

        private int _size = 0;
        private UInt32 _data = 0;

        /// <summary>
        /// Initializes a new instance of BitField
        /// </summary>
        /// <param name="size">Size of the BitField, in bytes</param>
        public HermesBitField(int size)
        {
            // Capped at 4 bytes because the value is held in a UInt32.
            if (size > MaxSize || size < 1)
                throw new ArgumentException("Minimum size of a HermesBitField is 1, maximum size of a HermesBitField is " + MaxSize);

            _size = size;
        }

        /// <summary>
        /// Initializes a new instance of BitField
        /// </summary>
        /// <param name="size">Size of the BitField, in bytes</param>
        /// <param name="initialValue">Initial value of the bitfield</param>
        public HermesBitField(int size, UInt32 initialValue) : this(size)
        {
            _data = initialValue;
        }

        /// <summary>
        /// Initializes a new HermesBitField using an array of bytes (as read from the datastream)
        /// </summary>
        /// <param name="bytes">The byte array to initialize the bitfield with</param>
        internal HermesBitField(byte[] bytes) : this(bytes.Length)
        {
            // Uses += instead of |=; it gives the same result because each byte lands in its own
            // bit range.
            for (int i = 0; i < _size; i++)
                _data += (UInt32)bytes[i] << (i * 8);
        }

        /// <summary>
        /// Converts this Hermes BitField datastructure to a byte array, for placement in a HermesDataStream object
        /// </summary>
        /// <returns>The byte array this HermesBitField is equavalent to</returns>
        internal byte[] ToArray()
        {
            // Writes little-endian, the reverse of the byte-array constructor. Bits above _size*8
            // are dropped.
            byte[] returnValue = new byte[_size];

            for (int i = 0; i < _size; i++)
                returnValue[i] = (byte)((_data >> (i * 8)) & 0xFF);

            return returnValue;
        }

        /// <summary>
        /// Gets the size (in bytes) of this bitfield
        /// </summary>
        public int Size { get { return _size; } }

        /// <summary>
        /// Allows setting of individual bits using array notation
        /// </summary>
        public bool this[int index]
        {
            get
            {
                // Valid indexes are 0 to size*8-1.
                if (index < 0 || index >= _size * 8)
                    throw new ArgumentException("Index too high for _size of BitField!");

                return !((_data & (1 << index)) == 0);
            }
            set
            {
                if (index < 0 || index >= _size * 8)
                    throw new ArgumentException("Index too high for _size of BitField!");

                if (value)
                    _data |= (UInt32)(1 << index);
                else
                    _data &= ~(UInt32)(1 << index);
            }
        }

        /// <summary>
        /// Gets a string representation of this BitField
        /// </summary>
        public override string ToString()
        {
            // Prints binary digits after the "0x" prefix, most significant bit first. A 1-byte
            // value of 5 prints 0x00000101.
            StringBuilder stringBuilder = new StringBuilder("0x");

            for (int i = _size - 1; i > -1; i--)
            {
                for (int j = 7; j > -1; j--)
                    stringBuilder.Append(this[(i * 8) + j] ? "1" : "0");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Compares this HermesBitField to another object
        /// </summary>
        /// <param name="obj">The object with which to compare</param>
        /// <returns>True if obj is a HermesBitField and equal in value, False if not</returns>
        public override bool Equals(object obj)
        {
            HermesBitField bitField = obj as HermesBitField;
            return bitField != null && _data == bitField._data;
        }

        /// <summary>
        /// Gets the hash code of this object, which gets based on this value of the bitfield itself. See if this fits your needs.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return (int)_data;
        }
    }
}
