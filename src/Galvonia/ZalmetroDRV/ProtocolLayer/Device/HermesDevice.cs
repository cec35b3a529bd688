/*
 * Extends a hand-held device for the Hermes protocol with session gating and optional telegram
 * compression. Each incoming type-0 telegram is inspected first. A power-on arms the session wait
 * and, when compression is supported, recreates the compression state. A Hermes data telegram may
 * record a pending session number. An ACK may confirm the first compressed telegram. Compressed
 * Hermes data is decompressed, or uncompressed data feeds the dictionary, before the base class
 * sees the telegram. SendOverride drops every outgoing telegram after a power-on until an outgoing
 * Hermes data telegram carries the pending session, and otherwise compresses when compression is
 * enabled. The static helpers test power-on data for the Hermes marker and the compression bit.
 */
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.ProtocolLayer.Compression;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Device
{
    class HermesDevice : HandHeldDevice
    {
        static NLog.Logger _logger = NLog.LogManager.GetLogger(typeof(HermesDevice).ToString());

        /// <summary>
        /// Compression and decompression handlers; both are replaced with fresh instances on every
        /// power-on seen while compression is supported.
        /// </summary>
        ICompressionHandler _compHandler;
        IDecompressionHandler _decomprHandler;

        /// <summary>
        /// Session number read from an incoming Hermes data telegram; it stays nonzero until an
        /// outgoing Hermes data telegram repeats the same value.
        /// </summary>
        uint _sessionPending = 0;
        /// <summary>
        /// Raised by a power-on; while it is true SendOverride transmits nothing, and only a
        /// matching outgoing session clears it.
        /// </summary>
        bool _waitForStartSession = false;
        bool _supportsCompression = false;
        /// <summary>
        /// Dictionary sync state: the incoming dictionary is updated only after the ACK for the
        /// first compressed telegram, whose number is kept here (-1 until one is sent).
        /// </summary>
        bool _receivedACKforFirstCompressedTele = false;
        bool _firstCompressedTeleSent = false;
        int _telNrOfFirstCompressedTele = -1;

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the HermesDevice class.
        /// </summary>
        /// <param name="serialNr"></param>
        /// <param name="protocolFramer"></param>
        /// <param name="ProtocolHandler"></param>
        public HermesDevice( int serialNr, ICommunication protocolFramer, ProtocolHandler ProtocolHandler ) : base( serialNr, protocolFramer, ProtocolHandler ) { }

        #endregion

        public ICompressionHandler CompHandler
        {
            get { return _compHandler; }
            set { _compHandler = value; }
        }

        public IDecompressionHandler DecomprHandler
        {
            get { return _decomprHandler; }
            set { _decomprHandler = value; }
        }

        /// <summary>
        /// Set from outside; handlers are only created at a later power-on that finds this true.
        /// </summary>
        public bool SupportsCompression
        {
            get { return _supportsCompression; }
            set 
            { 
                _supportsCompression = value;
                _logger.Debug( "HermesDevice.SupportsCompression set to " + ( _supportsCompression? "true" : "false" ) );
            }
        }

        public override void ReceivedTelegramType0( ITelegramType0 tele )
        {
            if( tele.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR )
            {
                _waitForStartSession = true;

                if( _supportsCompression ) //decide based on previously received telegrams
                {
                    if( _compHandler == null )
                        _logger.Info( "HermesDevice.ReceivedTelegramType0: Received Galvonia Power On instr, compression and decompression handlers are initiated." );
                    else
                        _logger.Info( "HermesDevice.ReceivedTelegramType0: Received Galvonia Power On instr, compression and decompression handler are reset." );
                    // The compressor starts from an empty dictionary and the first-compressed
                    // tracking is cleared, so dictionary building restarts together with the
                    // device.
                    CompHandler = new CompressionHandler( new byte[0] );
                    DecomprHandler = new DecompressionHandler( );
                    _receivedACKforFirstCompressedTele = false;
                    _firstCompressedTeleSent = false;
                    _telNrOfFirstCompressedTele = -1;
                }
            }
            else if( tele.Instruction == Type0_Instruction.HERMES_DATA_INSTR )
            {
                // A session is taken only from a payload of at least 16 bytes with the fixed
                // pattern at indexes 1 to 6; index 2 may be any value from 0x07 up.
                if( tele.TelegramData.Length >= 16 
                    && tele.TelegramData[ 1 ] == 0x00 
                    && tele.TelegramData[ 2 ] >= 0x07 
                    && tele.TelegramData[ 3 ] == 0x00 
                    && tele.TelegramData[ 4 ] == 0x00        //EAN
                    && tele.TelegramData[ 5 ] == 0x01        //EAN
                    && tele.TelegramData[ 6 ] == 0x00 )      //EAN
                {
                    // Bytes 12 to 15 are read little-endian: 01 02 03 04 gives 0x04030201.
                    _sessionPending
                                    = ( (uint) tele.TelegramData[15] ) << 24
                                    | ( (uint) tele.TelegramData[14] ) << 16
                                    | ( (uint) tele.TelegramData[13] ) << 8
                                    | tele.TelegramData[12];
                }
            }

            if ( tele.Instruction == Type0_Instruction.ACK_INSTR )
            {
                // Only the first matching ACK counts; later ACKs with that number change nothing
                // until the next power-on resets the flag.
                if( _receivedACKforFirstCompressedTele == false && tele.TelegramNumber == _telNrOfFirstCompressedTele )
                {
                    _receivedACKforFirstCompressedTele = true;
                    _logger.Debug( "HermesDevice.ReceivedTelegramType0: ACK received for first compressed tele sent snr={0} instr={1} telNr={2}", tele.SerialNumber, tele.Instruction, tele.TelegramNumber );
                }
            }

            if( tele.Instruction == Type0_Instruction.HERMES_DATA_INSTR && _supportsCompression )
            {
                // A repeated telegram number is skipped so a re-received telegram does not
                // decompress or update the dictionary a second time.
                if( _lastReceivedTelegramNumber != tele.TelegramNumber ) //to prevent dictionary update again when telegram is re-received
                {
                    byte[] teleData = tele.TelegramData;
                    byte sensitiveFlagByte = teleData[0];
                    // Bit 0x80 of the first byte marks a compressed payload.
                    if( ( sensitiveFlagByte & 0x80 ) == 0x80 ) //tele is compressed
                    {
                        byte[] decompressedBytes = _decomprHandler.DecompressData( teleData, true, true );
                        // The payload is rebuilt as the original flag byte followed by the
                        // decompressed bytes, wrapped in a single command. This replaces
                        // tele.Data, so the base class sees the uncompressed layout.
                        List<byte> bytes = new List<byte>( decompressedBytes.Length + 1 );
                        bytes.Add( sensitiveFlagByte );
                        bytes.AddRange( decompressedBytes );
                        //sensitiveFlag is stored in normal way in the same spot as in the compressed package
                        ICommandList commands = ProtocolFactory.CreateCommandList();
                        ICommand decomprCommand = ProtocolFactory.CreateCommand( bytes );
                        commands.Add( decomprCommand );
                        tele.Data = commands;

                        CompressionLogger.LogCompressedTeleReceivedFromClient( tele, teleData );
                    }
                    else //tele was not compressed => update dictionary if needed
                    {
                        // Before that ACK the client has no dictionary yet, so uncompressed data
                        // is not added to the decompressor's dictionary.
                        if( _receivedACKforFirstCompressedTele ) //means client received first compressed tele and now has a dictionary
                            _decomprHandler.UpdateDictionary( teleData, true ); //NOTE: sensitiveFlag is always sensitive in HermesData telegram

                        CompressionLogger.LogUnCompressedTeleReceivedFromClient( tele );
                    }
                }
            }

            // Called last so the base class receives the decompressed data.
            base.ReceivedTelegramType0( tele );
        }

        protected override void LogTele(ITelegramType0 tele0)
        {
            _logger.Debug( "HermesDevice.ReceivedTelegramType0 start - snr={0} instr={1} telNr={2}", tele0.SerialNumber, tele0.Instruction, tele0.TelegramNumber );
        }

        protected override void SendOverride( ICompressibleTelegram tele )
        {
            // Only a Hermes data send can end the wait, and only while a session is pending.
            if( _sessionPending != 0 && tele.Instruction == Type0_Instruction.HERMES_DATA_INSTR )
            {
                uint firstSession = 0;
                if (   tele.Data.RawData.Length >= 10
                    && tele.Data.RawData[1] == 0x00
                    && tele.Data.RawData[2] >= 0x07
                    && tele.Data.RawData[3] == 0x00
                    && tele.Data.RawData[4] == 0x00        //EAN
                    && tele.Data.RawData[5] == 0x01        //EAN
                    )
                {
                    // Bytes 6 to 9 are read little-endian. If they match the pending session, the
                    // wait ends and this telegram itself is sent.
                    firstSession = ((uint) tele.Data.RawData[9]) << 24
                                    | ((uint) tele.Data.RawData[8]) << 16
                                    | ((uint) tele.Data.RawData[7]) << 8
                                    | tele.Data.RawData[6];
                    if (firstSession == _sessionPending)
                    {
                        _sessionPending = 0;
                        _waitForStartSession = false;
                    }
                }
            }

            // While waiting for the session, the telegram is dropped and only logged.
            if( !_waitForStartSession )
            {
                //try to compress
                if( _supportsCompression )
                {
                    // Each send gets the current telegram number before the compression attempt,
                    // so a compressed first telegram records the number the later ACK will carry.
                    CompressibleTelegram compressedTele = new CompressibleTelegram( tele );
                    compressedTele.TelegramNumber = _telegramNumber;
                    compressedTele.TryCompressTelegramDataUsingHandler( _compHandler );

                    if( _firstCompressedTeleSent == false )
                    {
                        // Until one telegram actually goes out compressed, each uncompressed
                        // attempt resets the compressor's dictionary, keeping it in step with a
                        // client that has no dictionary yet.
                        if( compressedTele.IsCompressed )
                        {
                            _firstCompressedTeleSent = true;
                            _telNrOfFirstCompressedTele = compressedTele.TelegramNumber;
                            _logger.Debug( "HermesDevice.SendOverride: First compressed tele sent snr={0} instr={1} telNr={2} compressed={3}", compressedTele.SerialNumber, compressedTele.Instruction, compressedTele.TelegramNumber, compressedTele.IsCompressed );
                        }
                        else
                            _compHandler.ResetDictionary(); //NOTE: it is possible that first HermesData tele cannot be compressed and a later one can, therefore check _firstCompressedTeleSent first!!! 
                    }

                    //send
                    base.SendOverride( compressedTele );
                }
                else
                    base.SendOverride( tele );
            }
            else
                _logger.Debug( "DeviceBase.Send ! SESSION WAS NOT STARTED ! No telegram transmitted. (_sessionPending=" + _sessionPending.ToString() );
        }

        /// <summary>
        /// Returns true for a power-on whose data starts 01 00 E0 and whose length is 3, 4 or at
        /// least 6; a length of 5 is rejected even with the same prefix.
        /// </summary>
        public static bool IsHermesDevicePowerOnINSTR( TelegramType0 tele )
        { 
            byte[] md = tele.Data;
            if( tele.Instruction == TelegramType0.Instructions.GALVONIA_POWER_ON_INSTR
                && md.Length != 5
                && md.Length >= 3
                && md[ 0 ] == 0x01
                && md[ 1 ] == 0x00
                && md[ 2 ] == 0xE0 )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Requires the power-on test plus a fourth byte with bit 0 set; for example 01 00 E0 01
        /// gives true and 01 00 E0 02 gives false.
        /// </summary>
        public static bool IsCompressionAvailableForHermes( TelegramType0 tele )
        {
            byte[] md = tele.Data;
            if( IsHermesDevicePowerOnINSTR( tele ) && md.Length >= 4 )
            {
                if( ( md[3] & 0x01 ) == 0x01 )
                    return true;
            }

            return false;
        }
    }
}
