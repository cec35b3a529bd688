using System;
using System.Text;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    // Position:    1   2   3 4   5     6
    // Contents:    s   s   t n   i     data
    // Name:       [------]     [-tele------]
    //      [-----protocol----]  
    //
    // s:  serialnumber
    // t:  telegramtype (0)
    // n:  telegramnumber
    // i:  instruction
    // data: 0 - N bytes
    internal class TelegramType0 : TelegramBase
    {
        #region Internal enums
        internal enum Instructions : byte
        {
            HERMES_DATA_INSTR			= 8,
            ASCII_SCREEN_INSTR			= 16,
            KEYB_INSTR                  = 32,   
            KEYB_STRING_INSTR           = 33,
            TAG_DATA_INSTR              = 34,
            SCAN_DATA_INSTR             = 35,
            BLUETOOTH_INSTR             = 36,
            COM_DATA_INSTR              = 40,
            COM_STATUS_INSTR            = 41,
            COM_READY_INSTR             = 42,
            COM_TIMEOUT_INSTR           = 43,
            MACRO_DEFINE                = 44,
            PROGRAM_KEY_INSTR           = 45,
            GALVONIA_POWER_ON_INSTR     = 48,
            TERMINAL_POWER_ON_INSTR     = 48,
            RF_PRINTER_STATUS_INSTR     = 51,
            GALVONIA_POWER_OFF_INSTR    = 52,
            ACK_INSTR                   = 64,
            NAK_INSTR                   = 65,
            HOST_LOGIN_INSTR            = 96,
            IGNORE_ME_BOOT_REQUEST      = 99,
            RESET_GALVONIA_INSTR        = 101,
            ROUTER_CMD_INSTR            = 112,
            XMT_ROUTER_INSTR            = 113,
            DATA_INSTR                  = 143,
            FAX_DATA_INSTR              = 144,
            OM_STATUS_INSTR             = 145,
            GET_VERSION_INSTR           = 246,
            XMT_VERSION_INSTR           = 247,
            XMT_MACRO_CHECKSUM_INSTR    = 252,
            UNKNOWN = 255,
        }

        internal enum RouterSubCommand : byte
        {
            SYSTEM_RESET        = 0,
            SET_CHANNEL_NR      = 1,
            WRITE_FLASH         = 128,
            GET_BASE_STATIONS_SNR  = 129,
            GET_SOFTWARE_VERSION= 130,
            GET_CHANNEL_NR      = 131,
        }
        #endregion Internal enums

        private byte _telegramNumber = 0;
        private Instructions _instruction = Instructions.UNKNOWN;
        private byte[] _dataWithoutProtocolHeader;
        private byte[] _dataWithoutHeader;
        private byte _instructionAsValue;

        /// <summary>
        /// Instantiate a Telegram Type 0 from a given byte array.
        /// The data should contain a complete telegram.
        /// </summary>
        /// <param name="data">Contains one (complete) telegram.</param>
        public TelegramType0( byte[] data ) : base( data )
        {
            // Parsing constructor. The base class has already split the raw bytes, and only type 0
            // is accepted here.
            if( TelegramType != 0 )
            {
                throw new InvalidCastException("TelegramType0.TelegramType0: The received telegram data is not a TelegramType0.\r\n Type of received telegram: "+TelegramType);
            }

            // The raw layout as used here is: 2 bytes before the serial number (offsets 0 to 1),
            // serial number at 2 to 3, type at 4, telegram number at 5, instruction at 6, data
            // from 7, then 2 trailing bytes. 7 + 2 = 9, so 9 bytes is the smallest telegram with
            // empty data.
            if( _rawProtocolData.Length >= 9 )
            {
                _telegramNumber = GetTelegramNumber( _rawProtocolData );
                InstructionAsValue = GetTelInstructionAsValue( _rawProtocolData );

                if(_dataWithoutProtocolHeader == null ) _dataWithoutProtocolHeader = new byte[ _rawProtocolData.Length - 6] ; // -6 (SNR, TT, TN, INSTR). Less heap allocation.
                // Copies from offset 4 for Length-6 bytes: type, number, instruction and data,
                // ending before the 2 trailing bytes. Example: 12 raw bytes give 6 bytes here.
                Buffer.BlockCopy(_rawProtocolData, 4, _dataWithoutProtocolHeader, 0, _rawProtocolData.Length-6 );

                if( _dataWithoutHeader == null ) _dataWithoutHeader = new byte[ _rawProtocolData.Length - 9] ; // -9 (SNR, TT, TN, INSTR + checksum). Less heap allocation.
                // Data only, from offset 7 for Length-9 bytes. Example: 12 raw bytes give 3 data
                // bytes.
                Buffer.BlockCopy(_rawProtocolData, 7, _dataWithoutHeader, 0, _rawProtocolData.Length-9 );
            }
            else
            {
                throw new System.ArgumentException( "TelegramType0.TelegramType0: A correct telegram of type 0 contains at least 11 bytes.", "TelegramType0.TelegramType0:byte[] data" );
            }
        }

        /// <summary>
        /// Instantiate a TelegramType0 from scratch with a given data packet, a given telegram number and a given instructioncode.
        /// The telegram number should really be ever-increasing in each separate connection between Galvonia and host.
        /// </summary>
        /// <param name="serialnumber">Serial number of the Galvonia for which the telegram is intended.</param>
        /// <param name="telegramnumber">Telegram number of the telegram being created.</param>
        /// <param name="instructionCode"><see cref="Instructions"/></param>
        /// <param name="data">A byte array containing data to be encapsulated in this telegram.</param>
        public TelegramType0( int serialnumber, byte telegramnumber, Instructions instructionCode, byte[] data )
            : this(serialnumber, telegramnumber, instructionCode, data, 0, data.Length)
        {            
        }

        /// <summary>
        /// Instantiate a TelegramType0 from scratch with a given data packet, a given telegram number and a given instructioncode.
        /// The data is given as a reference to a byte array with start offest index and the number of bytes to import, count.
        /// The telegram number should really be ever-increasing in each separate connection between Galvonia and host.
        /// </summary>
        /// <param name="serialnumber">Serial number of the Galvonia for which the telegram is intended.</param>
        /// <param name="telegramnumber">Telegram number of the telegram being created.</param>
        /// <param name="instructionCode"><see cref="Instructions"/></param>
        /// <param name="data">A byte array containing data to be encapsulated in this telegram.</param>
        /// <param name="index">Start offset in data.</param>
        /// <param name="count">Number of bytes to import from data.</param>
        public TelegramType0( int serialnumber, byte telegramnumber, Instructions instructionCode, byte[] data, int index, int count )
        {
            Init( serialnumber, telegramnumber, instructionCode, data, index, count );
        }

        /// <summary>
        /// Instantiate a TelegramType0 from scratch a given telegram number.
        /// The telegram number should be ever-increasing in each separate connection between the Galvonia and the host.
        /// </summary>
        /// <param name="serialNumber">Serial number of the Galvonia for which the telegram is intended.</param>
        /// <param name="telegramnumber">Telegram number of the telegram being created.</param>
        public TelegramType0( int serialNumber, byte telegramnumber, Instructions instruction )
        {
            Init( serialNumber, telegramnumber, instruction, new byte[0], 0, 0 );
        }

        private void Init( int serialnumber, byte telegramnumber, Instructions instructionCode, byte[] data, int index, int count )
        {
            // The data array is sized to count, so count 0 gives an empty Data array.
            if(_dataWithoutHeader == null ) _dataWithoutHeader = new byte[ count ] ;
            _serialNumber = serialnumber;
            Buffer.BlockCopy(data, index, _dataWithoutHeader, 0, count);

            // Outgoing layout is 5 header bytes plus data: serial low, serial high, type, number,
            // instruction. Example: count 3 gives an 8-byte buffer.
            byte[] buff = new byte[count+5];
            buff[0] = (byte)(_serialNumber&0xFF);          // snr low
            // Only the low 16 bits of the serial number go on the wire. Example: 0x12345 is
            // written as 0x45, 0x23.
            buff[1] = (byte)(_serialNumber>>8);            // snr high
            _telegramType = 0;                             // telegram type 0
            buff[2] = 0;
            _telegramNumber = buff[3] = telegramnumber;    // telegram number
            // Going through InstructionAsValue keeps _instruction and _instructionAsValue in step.
            // Alias values such as 48 map to whichever name the enum resolves.
            InstructionAsValue = (byte)instructionCode;    // instruction
            buff[4] = (byte) _instruction;

            Buffer.BlockCopy(data, index, buff, 5, count);
            _dataWithoutProtocolHeader = buff;
        }
        
        
        /// <summary>
        /// Instantiate a TelegramType0 from scratch with a given data packet, a given telegram number and a given instructioncode.
        /// The telegram number should really be ever-increasing in each separate connection between Galvonia and host.
        /// </summary>
        /// <param name="serialnumber">Serial number of the Galvonia for which the telegram is intended.</param>
        /// <param name="telegramnumber">Telegram number of the telegram being created.</param>
        /// <param name="instructionAsValue"><see cref="Instructions"/></param>
        /// <param name="data">A byte array containing data to be encapsulated in this telegram.</param>
        public TelegramType0( int serialnumber, byte telegramnumber, byte instructionAsValue, byte[] data )
            : this(serialnumber, telegramnumber, instructionAsValue, data, 0, data.Length )
        {
        }

        /// <summary>
        /// Instantiate a TelegramType0 from scratch with a given data packet, a given telegram number and a given instructioncode.
        /// The data is given as a reference to a byte array with start offest index and the number of bytes to import, count.
        /// The telegram number should really be ever-increasing in each separate connection between Galvonia and host.
        /// </summary>
        /// <param name="serialnumber">Serial number of the Galvonia for which the telegram is intended.</param>
        /// <param name="telegramnumber">Telegram number of the telegram being created.</param>
        /// <param name="instructionAsValue"><see cref="Instructions"/></param>
        /// <param name="data">A byte array containing data to be encapsulated in this telegram.</param>
        /// <param name="index">Start offset in data.</param>
        /// <param name="count">Number of bytes to import from data.</param>
        public TelegramType0( int serialnumber, byte telegramnumber, byte instructionAsValue, byte[] data, int index, int count )
        {
            Init( serialnumber, telegramnumber, instructionAsValue, data, index, count );
        }

        /// <summary>
        /// Instantiate a TelegramType0 from scratch a given telegram number. 
        /// The telegram number should be ever-increasing in each separate connection between the Galvonia and the host.
        /// </summary>
        /// <param name="serialNumber">Serial number of the Galvonia for which the telegram is intended.</param>
        /// <param name="telegramnumber">Telegram number of the telegram being created.</param>
        public TelegramType0( int serialNumber, byte telegramnumber, byte instructionAsValue )
        {
            Init( serialNumber, telegramnumber, instructionAsValue, new byte[0], 0, 0 );
        }

        private void Init( int serialnumber, byte telegramnumber, byte instructionAsValue, byte[] data, int index, int count )
        {
            if( _dataWithoutHeader == null ) _dataWithoutHeader = new byte[ count ] ;
            _serialNumber = serialnumber;
            Buffer.BlockCopy(data, index, _dataWithoutHeader, 0, count);

            byte[] buff = new byte[count+5];
            buff[0] = (byte)(_serialNumber&0xFF);          // snr low
            buff[1] = (byte)(_serialNumber>>8);            // snr high
            _telegramType = 0;                             // telegram type 0
            buff[2] = 0;
            _telegramNumber = buff[3] = telegramnumber;    // telegram number
            // A raw byte keeps undefined instruction codes on the wire unchanged. The Instruction
            // property then reads UNKNOWN.
            InstructionAsValue = instructionAsValue;
            buff[4] = _instructionAsValue;                 // instruction

            Buffer.BlockCopy(data, index, buff, 5, count);
            _dataWithoutProtocolHeader = buff;
        }

        // For static functions.
        internal static byte GetTelegramNumber( byte[] tele )
        {
            return tele[5];
        }

        internal static Instructions GetTelInstruction( byte[] tele )
        {
            return (Instructions)tele[6];
        }

        internal static byte GetTelInstructionAsValue( byte[] tele )
        {
            return tele[6];
        }

        #region Public properties

        /// <summary>
        /// The telegram's number. Used to avoid duplicate messages to the
        /// Galvonia residing in the fact that the telegram number should stay
        /// the same between a send attempt/s and the reception of an ACK.
        /// The pair [serialnumber, telegramnumber] should be unique.
        /// </summary>
        internal byte TelegramNumber
        {
            get{ return _telegramNumber; }
            set{ _telegramNumber = value; }
        }

        /// <summary>
        /// Instruction for the order terminal.
        /// See also <see cref="Instructions"/>
        /// </summary>
        public Instructions Instruction
        {
            get {return _instruction;}
            set 
            {
                _instruction = value;
                _instructionAsValue = (byte) value;
            }
        }

        /// <summary>
        /// Instruction for the order terminal represented as a byte.
        /// So that non-defined values also could be used, this is because some values are not properly enumerated.
        /// See also: <see cref="Instructions"/>
        /// </summary>
        public byte InstructionAsValue
        {
            get { return _instructionAsValue; }
            set
            {
                try
                {
                    // Reset first so that a value not in the enum leaves Instruction as UNKNOWN
                    // while the raw byte is still stored.
                    _instruction = Instructions.UNKNOWN;
                    if( Enum.IsDefined( typeof(Instructions), value) ) _instruction = (Instructions) value;
                    _instructionAsValue = value;
                }
                catch( Exception )
                {
                }
            }
        }

        internal byte[] DataWithoutProtocolHeader
        {
            get { return _dataWithoutProtocolHeader; }
        }

        /// <summary>
        /// Data in the telegram.
        /// Does not include length and checksum (otherwise redundant information.
        /// </summary>
        public byte[] Data
        {
            get { return _dataWithoutHeader; }
        }

        #endregion

        /// <summary>
        /// A printable string containing SNR, Tele type, telegram number and datafield in hex.
        /// </summary>
        /// <returns>String with SNR, telegram type, tele nr and data field.</returns>
        public override string ToString()
        {
            try
            {
                StringBuilder ret = new StringBuilder();
                ret.Append("SerialNumber: "+SerialNumber+" ");
                ret.Append("TelegramType: "+TelegramType+" ");
                ret.Append("TelegramNumber: "+TelegramNumber+" ");
                ret.Append("TelegramInstruction: "+InstructionAsValue+" ");
                
                ret.Append("Data: ");
                // Also check sensitive flag.
                if( InstructionAsValue == (byte)Instructions.HERMES_DATA_INSTR
                    && ByteUtils.GetFlag( Data[0], 1 ) )
                {
                    // Data not shown it's sensitive data! (For security)
                    ret.Append(" Sensitive data");
                }
                else if( InstructionAsValue == (byte)Instructions.TAG_DATA_INSTR && Data[0] == 0xFD )
                {
                    // Data not shown it's encrypted sensitive data! (For security)
                    ret.Append("ENCRYPTED INFORMATION");
                }
                else
                {
                    for (int i = 0; i < Data.Length; i++)
                    {
                        // Hex without padding, so 0x0A prints as "A". Bytes are separated by
                        // spaces so they can still be told apart.
                        ret.Append(Data[i].ToString("X"));
                        ret.Append(" ");
                    }
                }
                return ret.ToString();

            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
