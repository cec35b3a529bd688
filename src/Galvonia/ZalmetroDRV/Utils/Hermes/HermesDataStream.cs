using System;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
    /// <summary>
    /// A Hermes datastream. This exists to simplify generation of Hermes service request telegrams.
    /// It serves two purposes, keeping an internal reference to the a byte array that can be accessed
    /// through the ToArray() call, and marking its data with certain datatypes as defined in the
    /// Hermes specification.
    /// </summary>
	[CLSCompliant(false)]
    internal class HermesDataStream
    {
        private const int _maxLengthByteArray = 255;
        private const int _maxLengthString = 255;
        private const string _errorByteArrayTooLong = "A Hermes byte array cannot have more than {0} bytes!";
        private const string _errorStringTooLong = "A Hermes string cannot have more than {0} bytes!";
        
        private const string _errorEndOfStreamWhenReadingType = "End of stream when reading {0} at position {1}. Stream size is {2} bytes.";
        private const string _errorEndOfStreamReadBytes = "End of stream when reading {0} bytes starting at position {1}. Stream size is {2} bytes.";
        private const string _errorEndOfStreamReadBitfield = "End of stream when reading {0} bytes starting at position {1}. Streams size is {2} bytes.";
        private const string _errorEndOfStreamReadByteArrayHeader = "Reached end of stream when reading Hermes byte array header starting at {0}. Stream size is {1} bytes.";
        private const string _errorEndOfStreamReadByteArrayData = "Reached end of stream when reading Hermes byte array starting at {0}, expected {1} byte. Stream size is {2} bytes.";
        private const string _errorEndOfStreamReadStringHeader = "Reached end of stream when reading Hermes string header starting at {0}. Stream size is {1} bytes.";
        private const string _errorEndOfStreamReadStringData = "Reached end of stream when reading Hermes string starting at {0}, expected {1} byte. Stream size is {2} bytes.";
        
        private List<byte> _dataStream = new List<byte>();

        private int _readPointer = 0;

        /// <summary>
        /// Reads <paramref name="length"/> bytes from the internal data stream
        /// </summary>
        /// <param name="length">Number of bytes to read</param>
        /// <param name="exceptionMessage">If not null, throw an exception on end-of-stream with this exception message</param>
        /// <param name="exceptionParams">Parameters for exception message</param>
        private byte[] ReadFromDataStream(int length, string exceptionMessage, params object[] exceptionParams)
        {
            // If a message is given, a short read throws. Otherwise the read is clipped to the
            // bytes that remain.
            if (_readPointer + length > _dataStream.Count)
            {
                if (!String.IsNullOrEmpty(exceptionMessage))
                    throw new System.IO.EndOfStreamException(String.Format(exceptionMessage, exceptionParams));
                else
                    length = _dataStream.Count - _readPointer;
            }
            
            // Keeps a negative request, or a read pointer already past the end, from creating a
            // negative-sized array.
            if (length < 0)
                length = 0;

            byte[] returnValue = new byte[length];

            if (length > 0)
                _dataStream.CopyTo(_readPointer, returnValue, 0, length);

            _readPointer += length;

            return returnValue;
        }

        /// <summary>
        /// Gets the size of the Hermes buffered data stream
        /// </summary>
        public int Size
        {
            get { return _dataStream.Count; }
        }

        /// <summary>
        /// Write a Hermes byte (U8) to the stream
        /// </summary>
        public void WriteByte(byte value)
        {
            _dataStream.Add(value);
        }

        /// <summary>
        /// Writes the specified bytes directly to the datastream
        /// </summary>
        public void WriteBytes(IList<byte> buffer)
        {
            _dataStream.AddRange(buffer);
        }

        /// <summary>
        /// Writes the specified bytes directly to the datastream
        /// </summary>
        public void WriteBytes(params byte[] values)
        {
            _dataStream.AddRange(values);
        }

        /// <summary>
        /// Write a Hermes byte array to the stream
        /// </summary>
        public void WriteByteArray(IList<byte> buffer)
        {
            // Limited to 255 because the length prefix is one byte.
            if (buffer.Count > _maxLengthByteArray)
                throw new ArgumentException(String.Format(_errorByteArrayTooLong, _maxLengthByteArray));

            _dataStream.Add((byte)buffer.Count);
            _dataStream.AddRange(buffer);
        }

        /// <summary>
        /// Write a Hermes byte array to the stream
        /// </summary>
        public void WriteByteArray(params byte[] values)
        {
            if (values.Length > _maxLengthByteArray)
                throw new ArgumentException(String.Format(_errorByteArrayTooLong, _maxLengthByteArray));

            _dataStream.Add((byte)values.Length);
            _dataStream.AddRange(values);
        }

        /// <summary>
        /// Write a Hermes word (U16) to the stream
        /// </summary>
        public void WriteWord(UInt16 value)
        {
            _dataStream.Add((byte)(value & 0xFF));
            _dataStream.Add((byte)((value >> 8) & 0xFF));
        }

        /// <summary>
        /// Write a Hermes dword (U32) to the stream
        /// </summary>
        public void WriteDWord(UInt32 value)
        {
            _dataStream.Add((byte)(value & 0xFF));
            _dataStream.Add((byte)((value >> 8) & 0xFF));
            _dataStream.Add((byte)((value >> 16) & 0xFF));
            _dataStream.Add((byte)((value >> 24) & 0xFF));
        }

        /// <summary>
        /// Write a Hermes 32bit integer (I32) to the stream
        /// </summary>
        public void WriteInt32(Int32 value)
        {
            WriteDWord((UInt32)value);
        }

        /// <summary>
        /// Write a Hermes string to the stream
        /// </summary>
        public void WriteString(string value)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(value);

			// Counts UTF-8 bytes, not characters. Uses >=, so the longest accepted string is 254
			// bytes.
			if (buffer.Length >= _maxLengthString)
                throw new ArgumentException(String.Format(_errorStringTooLong, _maxLengthString));

            _dataStream.Add((byte)buffer.Length);
            _dataStream.AddRange(buffer);
        }

        /// <summary>
        /// Write a Hermes bit field to the stream
        /// </summary>
        public void WriteBitField(HermesBitField value)
        {
            // Written with no length prefix; the reader must know the size.
            WriteBytes(value.ToArray());
        }

        /// <summary>
        /// Clears the underlying data stream and resets the position pointer
        /// </summary>
        public void ClearStream()
        {
            _dataStream.Clear();
            ResetReadPosition();
        }

        /// <summary>
        /// Read a Hermes byte (U8) from the stream
        /// </summary>
        public byte ReadByte()
        {
            // The message arguments are evaluated before the read, so they report the position at
            // which the read started.
            return (ReadFromDataStream(1, _errorEndOfStreamWhenReadingType, "Byte", _readPointer, Size))[0];
        }

        /// <summary>
        /// Read a number of raw bytes from the stream
        /// </summary>
        /// <param name="nr">The number of bytes to read</param>
        public byte[] ReadBytes(int nr)
        {
            // Never throws on a short read; it returns fewer bytes instead, possibly none.
            return ReadFromDataStream(nr, null);
        }

        /// <summary>
        /// Read a Hermes byte array from the stream
        /// </summary>
        public byte[] ReadByteArray()
        {
            if (_readPointer >= _dataStream.Count)
                throw new System.IO.EndOfStreamException(String.Format(_errorEndOfStreamReadByteArrayHeader, _readPointer, Size));

            int startAddress = _readPointer;
            // Reads the one-byte length prefix and moves past it before reading the body.
            int readBytes = _dataStream[_readPointer++];

            return ReadFromDataStream(readBytes, _errorEndOfStreamReadByteArrayData, startAddress, readBytes, Size);
        }

        /// <summary>
        /// Read a Hermes bit field from the stream
        /// </summary>
        /// <param name="size">Size (in bytes) of the bit field to read</param>
        public HermesBitField ReadBitField(int size)
        {
            // A size outside 1 to 4 throws ArgumentException from HermesBitField after the bytes
            // have already been consumed.
            byte[] buffer = ReadFromDataStream(size, _errorEndOfStreamReadBitfield, size, _readPointer, Size);

            return new HermesBitField(buffer);
        }

        /// <summary>
        /// Read a Hermes word (U16) from the stream
        /// </summary>
        public UInt16 ReadWord()
        {
            byte[] buffer = ReadFromDataStream(2, _errorEndOfStreamWhenReadingType, "Word", _readPointer, Size);

            return (UInt16)(buffer[0] + (buffer[1] << 8));
        }

        /// <summary>
        /// Read a Hermes dword (U32) from the stream
        /// </summary>
        public UInt32 ReadDWord()
        {
            byte[] buffer = ReadFromDataStream(4, _errorEndOfStreamWhenReadingType, "DWord", _readPointer, Size);

            return buffer[0] + ((UInt32)buffer[1] << 8) + ((UInt32)buffer[2] << 16) + ((UInt32)buffer[3] << 24);
        }

        /// <summary>
        /// Read a Hermes 32bit integer (I32) from the stream
        /// </summary>
        public Int32 ReadInt32()
        {
            byte[] buffer = ReadFromDataStream(4, _errorEndOfStreamWhenReadingType, "Int32", _readPointer, Size);

            // The top byte's shift goes into the sign bit, so 0xFF 0xFF 0xFF 0xFF reads as -1.
            return buffer[0] + (buffer[1] << 8) + (buffer[2] << 16) + (buffer[3] << 24);
        }

        /// <summary>
        /// Read a Hermes string from the stream
        /// </summary>
        public string ReadString()
        {
            if (_readPointer >= _dataStream.Count)
                throw new System.IO.EndOfStreamException(String.Format(_errorEndOfStreamReadStringHeader, _readPointer, Size));

            int startAddress = _readPointer;
            int readBytes = _dataStream[_readPointer++];
            byte[] buffer = ReadFromDataStream(readBytes, _errorEndOfStreamReadStringData, startAddress, readBytes, Size);

            return Encoding.UTF8.GetString(buffer, 0, readBytes);
        }

        /// <summary>
        /// Resets the position pointer from which to read data from the stream
        /// </summary>
        public void ResetReadPosition()
        {
            _readPointer = 0;
        }
    }
}
