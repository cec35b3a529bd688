/*
 * Parses one Intel HEX record line into its fields, checking the start mark, then the total length
 * against the byte count, then the checksum, and stopping at the first failure with a code in
 * ErrorValue and IsDataSetValid cleared. Data records get their bytes decoded into Payload. The
 * other known record types stay valid but leave Payload null and set ErrorValue to 4. An
 * extended-linear-address record also stores its upper 16 address bits in a static field shared by
 * all instances, so records must be constructed in file order and UpperAddress reflects the latest
 * such record read. Parsing runs once, inside the constructor.
 */
using System;
using System.Globalization;

namespace EldaTor.Columbus
{
    class FlashData
    {
        #region constants
        public const String IntelHexRecordMark = ":";
        public const int IntelHexRecordTypeDataBinaryData = 0x00;
        public const int IntelHexRecordTypeEndOfFile = 0x01;
        public const int IntelHexRecordTypeExtendedSegmentAddress = 0x02;
        public const int IntelHexRecordTypeStartSegmentAddress = 0x03;
        public const int IntelHexRecordExtendedLinearAddress = 0x04;
        public const int IntelHexRecordStartLinearAddressRegister = 0x05;
        #endregion
        #region member variables
        private byte[] _nPayload = null;
        /// <summary>
        /// Starts true and only the three failed checks clear it; a parse exception propagates out
        /// of the constructor instead.
        /// </summary>
        private bool _bIsDataSetValid = true;
        /// <summary>
        /// 0 after a data record parses fully; 1 means bad start mark, 2 a length mismatch, 3 a
        /// checksum mismatch, and 4 a non-data record of a known type.
        /// </summary>
        private byte _nErrorValue = 0;
        #region Intel-Hex-Record members
        #region fully member variables
        private String _strHexFileDataSet = String.Empty;
        private byte _nByteCount = 0;
        private UInt16 _nLowerAddress = 0;
        private byte _nRecordType = 0;
        private byte _nChecksumme = 0;
        #endregion
        #region static
        /// <summary>
        /// Shared by every instance and set by each
        /// extended-linear-address record that is read.
        /// </summary>
        static private UInt16 _nUpperAddress = 0;
        #endregion
        #endregion
        #endregion
        #region constructor
        public FlashData(String strHexFileDataSet)
        {
            _strHexFileDataSet = strHexFileDataSet;
            SeperateHexFileDataSet();
        }
        #endregion
        #region properties
        public bool IsDataSetValid
        {
            get { return _bIsDataSetValid; }
        }
        public byte ErrorValue
        {
            get { return _nErrorValue; }
        }
        public String HexFileDataSet
        {
            get { return _strHexFileDataSet; }
        }
        public byte ByteCount
        {
            get { return _nByteCount; }
            set { _nByteCount = value; }
        }
        public UInt16 LowerAddress
        {
            get { return _nLowerAddress; }
        }
        public static UInt16 UpperAddress
        {
            get { return _nUpperAddress; }
        }
        public byte RecordType
        {
            get { return _nRecordType; }
            set { _nRecordType = value; }
        }
        public byte[] Payload
        {
            get { return _nPayload; }
        }
        public byte Checksumme
        {
            get { return _nChecksumme; }
            set { _nChecksumme = value; }
        }
        #endregion
        #region methods
        private void SeperateHexFileDataSet()
        {
            try
            {
                // Substring throws on an empty string, and the catch below rethrows it.
                if (_strHexFileDataSet.Substring(0, 1) != IntelHexRecordMark)
                {   // invalid Start of Hex-Record
                    _nErrorValue = 1;
                    _bIsDataSetValid = false;
                    return;
                }
                _nByteCount = byte.Parse(_strHexFileDataSet.Substring(1, 2), NumberStyles.AllowHexSpecifier);
                // A record is 1 mark character plus hex pairs for count, 2-byte address, type and
                // checksum (11 characters in all), plus 2 per data byte, so a 16-byte record must
                // be exactly 43 characters long.
                if (_strHexFileDataSet.Length != ((_nByteCount * 2) + 11))
                {   // incorrect amount of bytes
                    _nErrorValue = 2;
                    _bIsDataSetValid = false;
                    return;
                }
                _nLowerAddress = UInt16.Parse(_strHexFileDataSet.Substring(3, 4), NumberStyles.AllowHexSpecifier);
                _nRecordType = byte.Parse(_strHexFileDataSet.Substring(7, 2), NumberStyles.AllowHexSpecifier);
                if (_nRecordType == IntelHexRecordExtendedLinearAddress)
                {   // choose the upper bits of 32-Bit address
                    // The data field of this record, at index 9, holds the upper half of 32-bit
                    // addresses, which later records combine with their own LowerAddress.
                    _nUpperAddress = UInt16.Parse(_strHexFileDataSet.Substring(9, 4), NumberStyles.AllowHexSpecifier);
                }
                _nChecksumme = byte.Parse(_strHexFileDataSet.Substring(_strHexFileDataSet.Length - 2, 2), NumberStyles.AllowHexSpecifier);
                if (ValidateChecksum() == false)
                {
                    _nErrorValue = 3;
                    _bIsDataSetValid = false;
                    return;
                }
                // Only data records carry payload.
                if ((_nRecordType == IntelHexRecordTypeEndOfFile)
                    || (_nRecordType == IntelHexRecordTypeExtendedSegmentAddress)
                    || (_nRecordType == IntelHexRecordTypeStartSegmentAddress)
                    || (_nRecordType == IntelHexRecordExtendedLinearAddress)
                    || (_nRecordType == IntelHexRecordStartLinearAddressRegister))
                {
                    _nErrorValue = 4;
                    _bIsDataSetValid = true;
                    return;
                }
                _nPayload = new byte[_nByteCount];
                // Payload hex pairs begin at index 9, right after the type field, so byte k is
                // read from index 9 + 2k; record types outside the listed ones also reach this
                // loop.
                for (int nIndex = 9, nCounter = 0; nCounter < _nByteCount; nIndex += 2, nCounter++)
                    _nPayload[nCounter] = byte.Parse(_strHexFileDataSet.Substring(nIndex, 2), NumberStyles.AllowHexSpecifier);
            }
            catch (Exception ex)
            {
                // Tags the exception so callers can tell it came from record parsing; the bare
                // throw keeps the original stack trace.
                ex.Data.Add("source", "FlashData");
                throw;
            }
        }

        private Boolean ValidateChecksum()
        {
            byte nChecksum = 0;
            // Sums every byte from the count field up to the one before the checksum: for
            // ":0300300002337A1E" (length 17) the loop reads 03,00,30,00,02,33,7A at indexes 1 to
            // 13 and stops because nCounter must stay below 14.
            for (int nCounter = 1; nCounter < _strHexFileDataSet.Length - 3; nCounter += 2)
            {
                byte nTemp = 0;
                // A non-hex pair fails the check here instead of throwing.
                if (byte.TryParse(_strHexFileDataSet.Substring(nCounter, 2), NumberStyles.AllowHexSpecifier, NumberFormatInfo.CurrentInfo, out nTemp) == false)
                    return false;
                nChecksum += nTemp;
            }
            // Two's complement of the byte sum, wrapping mod 256: the example sums to 0xE2, giving
            // 0x1E, which matches its last pair.
            nChecksum = (byte)(~nChecksum + 1);
            if (nChecksum != _nChecksumme)
                return false;
            return true;
        }
        #endregion
    }
}
