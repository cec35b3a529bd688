/*
 * Drives a serial connection to a router through a search phase and a login phase. While the
 * serial number is 0, it steps through four baud rates and probes for the router's serial number.
 * When an XMT_ROUTER telegram arrives, it adopts that serial number, resets the network and moves
 * the port to the configured baud rate. A HOST_LOGIN at that rate marks the device connected.
 * HandleRepeateTimeout picks its action from this state: probe the next baud rate, count login
 * timeouts and fall back to searching after 20 of them, or resend the last queued telegram once
 * connected. ReceivedTelegramType0 advances the state and always forwards to the base device. A
 * per-serial-number statistic counts repeat timeouts and is cleared by any received telegram.
 */
using System;
using System.Threading;
using System.IO.Ports;

using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer.Compression;
using GALVONIA.Utils.Statistics;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Device
{
    class RouterDevice20 : DeviceBase
    {
        static NLog.Logger _logger = NLog.LogManager.GetLogger( typeof( RouterDevice20 ).ToString() );

        /// <summary>
        /// Baud rates probed in this order; the loops and index wrap below assume exactly four
        /// entries.
        /// </summary>
        private int[] _baudRatesArray = { 115200, 57600, 19200, 9600 };

        /// <summary>
        /// Index of the next baud rate to probe. The constructor sets it to the configured rate, so
        /// probing starts there.
        /// </summary>
        private int _currentBaudrateIndex = 0;

        private bool _hostLoginReceived = false;
        private bool _xmtRouterInstructionReceived = false;

        /// <summary>
        /// Consecutive repeat timeouts without a host login; reaching 20 restarts the baud search.
        /// </summary>
        private int _loginTimeOutCount = 0;

        /// <summary>
        /// Serial number the timeout statistic belongs to; repeat timeouts are counted only while
        /// the current serial number equals it.
        /// </summary>
        private int _checkTimeoutSerialNumber = 0;

        private StatSubject<int, int> _statSubjectRepeatTimeout = null;

        /// <summary>
        /// A nonzero serial number binds the REPEAT_TIMEOUT statistic entry for that number and
        /// zeroes it. Setting 0 leaves the previous entry and the remembered number unchanged.
        /// </summary>
        protected override int _serialNumber
        {
            get
            {
                return base._serialNumber;
            }
            set
            {
                base._serialNumber = value;

                if( base._serialNumber != 0 )
                {
                    _checkTimeoutSerialNumber = base._serialNumber;
                    _logger.Debug( "_checkTimeoutSerialNumber=" + _checkTimeoutSerialNumber );

                    _statSubjectRepeatTimeout = StatManager<int, int>.GetManager( "GALVONIA.ProtocolLayer.Device.REPEAT_TIMEOUT" )[ base._serialNumber ];
                    _statSubjectRepeatTimeout.Value = 0;
                }
            }
        }

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the RouterDevice20 class.
        /// </summary>
        /// <param name="serialNr"></param>
        /// <param name="protocolFramer"></param>
        /// <param name="protocolHandler"></param>
        public RouterDevice20( int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler )
            : base( serialNr, protocolFramer, protocolHandler )
        {
            _hostLoginReceived = false;
            _xmtRouterInstructionReceived = false;

            // Starts on the configured baud rate. This reads ProtocolFramer, which throws if the
            // framer is not a ProtocolFramer20.
            ProtocolFramer.SerialPort.BaudRate = ProtocolFramer.Baudrate;

            int i = 0;
            // Finds the configured rate in the list; for example 19200 gives index 2.
            for ( ; i < 4; i++ )
            {
                if ( _baudRatesArray[i] == ProtocolFramer.Baudrate )
                {
                    _currentBaudrateIndex = i;
                    break;
                }
            }
            // i reaches 4 only when no entry matched, so any other baud rate makes construction
            // fail.
            if( i == 4 )
            {
                throw new ArgumentOutOfRangeException( "baudRate", "The used baudrate is not valid. Please use one of 115200,57600,19200,9600." );
            }
        }

        #endregion

        private ProtocolFramer20 ProtocolFramer
        {
            get
            {
                if( _protocolFramer is ProtocolFramer20 )
                    return (ProtocolFramer20)_protocolFramer;
                else
                    throw new Exception( "RouterDevice20 -> ProtocolFramer: Error => _protocolFramer is not of type \"ConnectionSelector\" or \"ProtocolFramer20\"!" );
            }
        }


        /// <summary>
        /// This method encapsulates the action to be executed by timeout.
        /// When the Router Device is connecting with a Serial Number 0 and the BaudRate at least one
        /// HANDSHAKE_INSTR will send whit a predefined BaudRate. When the Serial Number is determined,
        /// the transmission with the first BaudRate would be complete.
        /// After the serial number is determined, the correct transmission are started.
        /// </summary>
        protected override void HandleRepeateTimeout()
        {
            // Serial number 0 means no router has answered yet, so each timeout probes the next
            // baud rate.
            if ( _serialNumber == 0 )
            {
                _hostLoginReceived = false;

                try
                {
                    OnConnectingStateChanged( ConnectingState.TryBaudrate, _baudRatesArray[_currentBaudrateIndex] );

                    // Uses the index, then advances it. At index 3 the port is set to 9600, the
                    // index becomes 4, and it wraps to 0 so the next probe uses 115200.
                    ProtocolFramer.SerialPort.BaudRate = _baudRatesArray[_currentBaudrateIndex++];
                    if ( _currentBaudrateIndex > 3 )
                        _currentBaudrateIndex = 0;

                    byte[] subcmd = { (byte) TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR };

                    _logger.Info( "RouterDevice20.HandleRepeateTimeout GET_BASE_STATIONS_SNR on " + ProtocolFramer.SerialPort.BaudRate + "baud" );

                    CompressibleTelegram tele = new CompressibleTelegram( 0, Type0_Instruction.ROUTER_CMD_INSTR );
                    tele.Data.Add( ProtocolFactory.CreateCommand( subcmd ) );
                    // The telegram number is stored back into the shared counter and wraps from
                    // 255 to 0 through the byte cast.
                    tele.TelegramNumber = _telegramNumber = (byte) ( _telegramNumber + 1 );
                    tele.CheckSumCalculator = CrcCheckSumCalculator.Instance;
                    // The same probe is sent twice, first with a CRC checksum and then with a sum
                    // checksum.
                    ProtocolFramer.SendTelegram( tele, 0 );

                    // send additional telegram with sum checksum
                    tele.CheckSumCalculator = SumCheckSumCalculator.Instance;
                    ProtocolFramer.SendTelegram( tele, 0 );
                }
                catch ( Exception ex )
                {
                    _logger.Error( "RouterDevice20.HandleRepeateTimeout _serialNumber==0\n" +
                        "   ex=" + ex.ToString() + "\n" +
                        " StackTrace=" + ex.StackTrace );
                }
            }
            else if ( _hostLoginReceived == false || _xmtRouterInstructionReceived == false )
            {
                try
                {
                    // Login timeouts are counted only while no host login has arrived; a login
                    // with no XMT_ROUTER yet does nothing here.
                    if ( _hostLoginReceived == false )
                    {
                        // Counts up to 20 timeouts; the 21st clears the XMT_ROUTER state and sets
                        // the serial number to 0, so the next timeout resumes the baud search.
                        if( _loginTimeOutCount < 20 )
                        {
                            _loginTimeOutCount++;
                        }
                        else
                        {
                            _xmtRouterInstructionReceived = false;
                            _serialNumber = 0;
                            _loginTimeOutCount = 0;
                        }
                    }
                }
                catch ( Exception ex )
                {
                    _logger.Error( "RouterDevice20.HandleRepeateTimeout _hostLoginReceived == false || _xmtRouterInstructionReceived == false\n" +
                        "   ex=" + ex.ToString() + "\n" +
                        " StackTrace=" + ex.StackTrace );
                }
            }
            else
            {
                // Connected state: the last queued telegram is sent again on each timeout.
                ICompressibleTelegram tele = GetLastTelegram();
                if ( tele != null )
                {
                    // The timeout statistic grows only for the serial number it was bound to.
                    if ( _statSubjectRepeatTimeout != null
                        && _serialNumber == _checkTimeoutSerialNumber )
                    {
                        _logger.Debug( "HandleRepeateTimeout for " + _serialNumber + " " + _checkTimeoutSerialNumber );

                        _statSubjectRepeatTimeout.Value += 1;
                    }

                    try
                    {
                        // Subcommand filtering applies only to telegrams whose exact type is
                        // CompressibleTelegram and whose instruction is ROUTER_CMD_INSTR; every
                        // other telegram is resent and stays queued.
                        if ( tele.GetType() == typeof( CompressibleTelegram ) )
                        {
                            if ( tele.Instruction == Type0_Instruction.ROUTER_CMD_INSTR )
                            {
                                switch ( (TelegramType0.RouterSubCommand) (byte) tele.TelegramData[0] )
                                {
                                    // These subcommands stay queued and are retried on every
                                    // timeout until answered.
                                    case TelegramType0.RouterSubCommand.SET_CHANNEL_NR: //retry XMT_ROUTER command to connect again to proper channel nr
                                    case TelegramType0.RouterSubCommand.WRITE_FLASH: //retry TELL_ROUTER command to connect again to proper channel nr
                                    //following telegrams are used at connection phase
                                    case TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR:
                                    case TelegramType0.RouterSubCommand.GET_SOFTWARE_VERSION:
                                    case TelegramType0.RouterSubCommand.GET_CHANNEL_NR:
                                        _logger.Debug( "RouterDevice20.HandleRepeateTimeout - Repeating Telegram" );
                                        //retry and don't remove _lastTelegram because connection is not established correctly yet 
                                        break;
                                    // SYSTEM_RESET and any other subcommand are taken off the
                                    // front of the send buffer under its lock. The send below
                                    // still transmits them one last time.
                                    case TelegramType0.RouterSubCommand.SYSTEM_RESET:
                                    default: //drop all telegram types and checksums types
                                        lock ( _sendBuffer.SyncRoot )
                                        {
                                            _sendBuffer.RemoveAt( 0 ); //drop even timeout telegram
                                        }
                                        break;
                                }
                            }
                        }
                        ProtocolFramer.SendTelegram( tele, 0 );
                    }
                    catch ( Exception ex )
                    {
                        _logger.Error( "RouterDevice20.HandleRepeateTimeout _sendBuffer.Count > 0\n" +
                        "   ex=" + ex.ToString() + "\n" +
                        " StackTrace=" + ex.StackTrace );
                    }
                }
            }
        }

        public override void ReceivedTelegramType0( ITelegramType0 data )
        {
            _logger.Debug( "RouterDevice20.ReceivedTelegramType0" );

            // Any received telegram resets the consecutive repeat-timeout count.
            if ( _statSubjectRepeatTimeout != null )
                _statSubjectRepeatTimeout.Value = 0;

            try
            {
                byte inst = (byte)data.Instruction;
                // Instruction bytes 0x40 and 0x41 skip the router state handling but are still
                // forwarded to the base device below.
                if ( inst == 0x40 || inst == 0x41 )
                {
                }
                else
                {
                    switch ( inst )
                    {
                        case (byte) Type0_Instruction.XMT_ROUTER_INSTR:
                            _logger.Debug( "RouterDevice20.ReceivedTelegramType0 case (byte)Type0_Instructions.XMT_ROUTER_INSTR" );

                            // Handled only until the connection is complete; afterwards an
                            // XMT_ROUTER changes nothing here.
                            if ( _serialNumber == 0 || _xmtRouterInstructionReceived == false || _hostLoginReceived == false )
                            {
                                _serialNumber = data.SerialNumber;

                                // The network reset is sent only once per search, as the flag is
                                // set right after. The port then switches to the configured baud
                                // rate.
                                if ( _xmtRouterInstructionReceived == false )
                                {
                                    OnConnectingStateChanged( ConnectingState.ResetNetwork, 0 );

                                    byte[] subcmd = { (byte) TelegramType0.RouterSubCommand.SYSTEM_RESET };

                                    // SerialNumber was just set from the received telegram, so the
                                    // reset targets the answering router. Like the probe, it is
                                    // sent with a CRC checksum and then a sum checksum.
                                    CompressibleTelegram tele = new CompressibleTelegram( SerialNumber, Type0_Instruction.ROUTER_CMD_INSTR );
                                    tele.Data.Add( ProtocolFactory.CreateCommand( subcmd ) );
                                    tele.TelegramNumber = _telegramNumber = (byte) ( _telegramNumber + 1 );
                                    tele.CheckSumCalculator = CrcCheckSumCalculator.Instance;
                                    ProtocolFramer.SendTelegram( tele, 0 );
                                    // send additional telegram with sum checksum
                                    tele.CheckSumCalculator = SumCheckSumCalculator.Instance;
                                    ProtocolFramer.SendTelegram( tele, 0 );

                                    _xmtRouterInstructionReceived = true;
                                    SetTargetBaudRate();
                                }
                            }

                            break;
                        case (byte) Type0_Instruction.HOST_LOGIN_INSTR:
                            // A login on the configured baud rate completes the connection. On any
                            // other rate the network is reset again and the port switched, so a
                            // later login can arrive on the right rate.
                            _serialNumber = data.SerialNumber;

                            if ( IsCurrentBaudrateTargetBaudRate() )
                            {
                                _hostLoginReceived = true;

                                OnConnected();
                            }
                            else
                            {
                                OnConnectingStateChanged( ConnectingState.ResetNetwork, 0 );

                                byte[] subcmd = { (byte) TelegramType0.RouterSubCommand.SYSTEM_RESET };

                                CompressibleTelegram tele = new CompressibleTelegram( SerialNumber, Type0_Instruction.ROUTER_CMD_INSTR );
                                tele.Data.Add( ProtocolFactory.CreateCommand( subcmd ) );
                                tele.TelegramNumber = _telegramNumber = (byte) ( _telegramNumber + 1 );
                                // The XMT_ROUTER flag is set so a following XMT_ROUTER does not
                                // send a second reset, while the login flag stays false until a
                                // login arrives on the target rate.
                                _xmtRouterInstructionReceived = true;
                                tele.CheckSumCalculator = CrcCheckSumCalculator.Instance;
                                ProtocolFramer.SendTelegram( tele, 0 );
                                // send additional telegram with sum checksum
                                tele.CheckSumCalculator = SumCheckSumCalculator.Instance;
                                ProtocolFramer.SendTelegram( tele, 0 );

                                SetTargetBaudRate();
                            }
                            // Both login paths clear the login timeout counter and reset the base
                            // device's send state and statistics.
                            _loginTimeOutCount = 0;
                            ResetSend();
                            ResetStatistics();

                            break;
                    }
                }
            }
            catch ( Exception ex )
            {
                _logger.Error( "RouterDevice20.ReceivedTelegramType0 EXCEPTION - " + ex.ToString() );
            }

            // Forwarded even when the handling above threw, since the exception is only logged.
            base.ReceivedTelegramType0( data ); // forward the Message to the basis device 
        }

        private void OnConnected()
        {
            _logger.Debug( "RouterDevice20.OnConnected" );

            if ( _statSubjectRepeatTimeout != null )
                _statSubjectRepeatTimeout.Value = 0;

            // Sets the base time-base multiplier to 2 when the connection completes, before the
            // connected event is raised.
            _timeBaseMultiplier = 2;

            _protocolHandler.RiseConnected_Event( new EventArgs() );
        }

        private void OnConnectingStateChanged( ConnectingState state, int baudrate )
        {
            _logger.Debug( "state = " + state + " baudreate = " + baudrate );

            _protocolHandler.RaiseConnectingStateChanged_Event( new ConnectingEventArgs( state, baudrate ) );
        }

        private void SetTargetBaudRate()
        {
            _logger.Debug( "RouterDevice20.SetTargetBaudRate" );

            // Waits 50 ms before switching the port (54 ms outside Windows CE), so the switch does
            // not follow straight after the reset telegrams were handed to the framer.
            Thread.Sleep( 50 );
            if( Environment.OSVersion.Platform != PlatformID.WinCE )
                Thread.Sleep( 4 );
            ProtocolFramer.SerialPort.BaudRate = ProtocolFramer.Baudrate;
        }

        private bool IsCurrentBaudrateTargetBaudRate()
        {
            // True when the port already runs at the framer's configured baud rate.
            if ( ProtocolFramer.SerialPort.BaudRate == ProtocolFramer.Baudrate )
                return true;
            else
                return false;
        }

        /// <summary>
        /// This method determines the correct action to take on the defined
        /// NAK reason.
        /// </summary>
        /// <param name="reason">the reason class</param>
        /// <returns></returns>
        protected override DeviceBase.NakAction GetActionForNak( NakReason reason )
        {
            // A NAK for the same telegram number or for waiting on power-on drops the telegram;
            // every other reason repeats it.
            switch( reason )
            {
                case NakReason.SAME_TEL_NR:
                case NakReason.WAIT_FOR_POWER_ON:
                    return NakAction.DROP;
                default:
                    return NakAction.REPEAT;
            }
        }
    }
}
