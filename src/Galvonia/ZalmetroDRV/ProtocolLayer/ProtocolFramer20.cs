using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;

using NLog;

using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.ProtocolLayer.Compression;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
	internal class ProtocolFramer20 : ICommunication, IDisposable
	{
		private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.ProtocolLayer.ProtocolFramer20");
		private static Logger _debugTeleLogger = LogManager.GetLogger("DebugTeleLog");

		private SerialPort _port = null; // RS232 port to communicate with
		private int _baudrate;
		private Thread _readThread = null;
		private List<Byte> _receivedBuffer = null;

        private byte[] _ackData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x40 };

        private IZalmetroTeleLogfileWriter _teleLogFile = null; // Write ZALMETRO-style .tele files
        private IZalmetroTeleLogfileWriter _serialTeleLogFile = null;

        protected bool _connectedToOMNetwork = false;

		public ProtocolFramer20(string portName, int baudRate)
		{
			try
			{
			    this._baudrate = baudRate;
				_receivedBuffer = new List<byte>(2048);
				portName = portName.TrimEnd(':');
				_port = new SerialPort(portName, _baudrate, Parity.None, 8, StopBits.One);
				_port.ReadTimeout = 1000;
				_port.ErrorReceived += new SerialErrorReceivedEventHandler(_port_ErrorReceived);
			}
			catch (Exception ex)
			{
				_logger.Error("ProtocolFramer: " + ex.ToString());
			}
		}

		private void _port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			_logger.Error("_port_errorReceived: " + e.EventType);
		}

		private static StringBuilder BuildDebugString(IList<byte> input)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in input)
			{
				sb.Append(b.ToString("X"));
				sb.Append(' ');
			}
			return sb;
		}

		private bool isDataCompressed(byte encByte)
		{
			return (encByte & 0x80) == 0x80;
		}

		/// <summary>
		/// Synchronized so that concurrent calls cannot interleave their changes to the shared
		/// receive buffer.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		internal void ProcessReceivedData(Byte[] bInput, int from, int count)
		{
			try
			{
				_logger.Debug("ProcessReceivedData begin");

				// add received bytes to buffer
				_receivedBuffer.AddRange(new DataPackageView(bInput, from, count));

				bool stop = false;
				int nextStartPosition = 0;
				// search through the buffer and extract the packages
				for (nextStartPosition = 0; nextStartPosition < _receivedBuffer.Count - 6 && !stop; )
				{
					// search the leading DEL
					nextStartPosition = _receivedBuffer.IndexOf(0x10, nextStartPosition);
					// Only DLE (0x10) opens a frame; with none left in the buffer no frame can
					// start, so all buffered bytes are dropped.
					if (nextStartPosition == -1)
					{
						// discard everything in the buffer, there where no DEL found
						_receivedBuffer.Clear();
						break;
					}
					else if (nextStartPosition > _receivedBuffer.Count - 6)
					{
						// remove the rest of the buffer, since dataPackages are at least 6 bytes
						_receivedBuffer.RemoveRange(0, nextStartPosition);
						break; // wait for more data
					}

					// remark: the KFM uses another request scheme that to be compliant we have a look here too
					// and discard the K,E,N requests coming from KFM
					bool delFound = false;
					// DLE ENQ (0x10 0x05) frames are cut out like telegrams but only hex-logged to
					// the debug tele log, never checked, acknowledged or forwarded.
					if (_receivedBuffer[nextStartPosition + 1] == 0x05)
						delFound = true;

					// check if the leading DLE is for a STX (Telegram or Telegram start)
					if (_receivedBuffer[nextStartPosition + 1] == 0x02 || delFound)
					{
						// search the tailing DLE ETX
						for (int tailStartPosition = nextStartPosition + 5; ; )
						{
							tailStartPosition = _receivedBuffer.IndexOf(0x10, tailStartPosition);
							// A DLE ETX pair is followed by two checksum bytes, so the tail DLE
							// needs three more bytes in the buffer; otherwise parsing stops and
							// the partial frame stays buffered.
							if (tailStartPosition == -1 || tailStartPosition >= _receivedBuffer.Count - 3)
							{ // at least 3 bytes must follow the DLE for a valid telegram 
								// or tele end telegram does not come in razor, wait for more data
								stop = true;
								break;
							}

							// check if found DLE is a telegram end for a telegram, otherwise look further
							if (_receivedBuffer[tailStartPosition + 1] == 0x03)
							{
								// complete telegram data is found, extract and enqueue for further processing
								byte[] oneCompleteTelegramIncludingDoubledDLE = new byte[tailStartPosition + 4 - nextStartPosition];
								_receivedBuffer.CopyTo(nextStartPosition, oneCompleteTelegramIncludingDoubledDLE, 0, tailStartPosition + 4 - nextStartPosition);
								// remove from buffer, so we can continue our searching
								_receivedBuffer.RemoveRange(0, tailStartPosition + 4);
                                if (delFound)
                                    DoDebugTeleLogForIncomingData(oneCompleteTelegramIncludingDoubledDLE);
                                else
								    ProcessReceivedTelegram(oneCompleteTelegramIncludingDoubledDLE);

								nextStartPosition = 0;
								// continue telegram search
								break;
							}
							else
							{
								// Skips the DLE and the byte after it, so a doubled DLE (0x10
								// 0x10) in the payload is not read as the frame end.
								tailStartPosition += 2; // Move passed the DLE. The next one could be our next DLE ETX
							}
						}
					}
					else
					{
						// RSP will not be used move passed the DLE, after this is removed
						_receivedBuffer.RemoveRange(0, nextStartPosition + 1);
						nextStartPosition = 0;
						// continue telegram search
					}
				} // end search telegram limits in the buffer
			} // end ProcessReceivedData
			catch (Exception ex)
			{
				_logger.Error("ProcessReceivedData ex=" + ex);
			}

			_logger.Debug("ProcessReceivedData end");
		}

        private static void DoDebugTeleLogForIncomingData(byte[] data)
        {
            if (_debugTeleLogger.IsDebugEnabled)
            {
                StringBuilder sb = new StringBuilder(data.Length*2);
                for (int i = 0; i < data.Length; i++)
                {
                    sb.Append(data[i].ToString("X"));
                    sb.Append(" ");
                }
                _debugTeleLogger.Debug(sb.ToString());
            }
        }

		private void OpenPort()
		{
			_logger.Debug("OpenPort start");

			try
			{
				if (_port != null)
				{
					_port.Open();
					_readThread = new Thread(new ThreadStart(this.ReadLoop));
					_readThread.IsBackground = true;
					_readThread.Name = "COM port read thread (" + _port.PortName + ")";
					_readThread.Start();
				}
			}
			catch (Exception ex)
			{
				_logger.Error("OpenPort ex=" + ex);
				throw ex;
			}

			_logger.Debug("OpenPort end");
		}


		private void ReadLoop()
		{
			try
			{
				byte[] receiveBuffer = new byte[512];
				while (_port.IsOpen)
				{
					try
					{
						int n = _port.Read(receiveBuffer, 0, receiveBuffer.Length);
						this.ProcessReceivedData(receiveBuffer, 0, n);
					}
					catch (TimeoutException)
					{ }
				}
			}
			catch (Exception ex)
			{
				_logger.Debug("Exception in ReadLoop: " + ex);
			}
		}

		private bool CheckCheckSum(ushort sum, IList<byte> teleData, out ChkSumType chkSumType)
		{
			bool isChecksumOk = false;
            // The checksum covers the unstuffed data from index 2 up to the last four bytes, the
            // DLE ETX and the two checksum bytes. CRC is tried first; the type that matches also
            // decides which calculator the ACK uses.
            if (sum == CrcCheckSumCalculator.Instance.GetChecksum(teleData, 2, teleData.Count - 4))
			{
				chkSumType = ChkSumType.CRC;
				isChecksumOk = true;
			}
            else if (sum == SumCheckSumCalculator.Instance.GetChecksum(teleData, 2, teleData.Count - 4))
			{
				chkSumType = ChkSumType.SUM;
				isChecksumOk = true;
			}
			else
				chkSumType = ChkSumType.UNDEFINED;

			return isChecksumOk;
		}

		protected void ProcessReceivedTelegram(byte[] dataToProcess)
		{
			_logger.Debug("ProcessReceivedTelegram start");

			try
			{
				DoFuncLogForIncommingData(dataToProcess);

				byte[] teleData = TelegramBase.RemoveDLEDoubleing(dataToProcess);

				// Only type 0 telegrams are handled; all others are dropped without an ACK.
				if (teleData[4] == 0) // check Telegram type
				{
					ChkSumType chkSumType;
					// The checksum is read from the still stuffed frame, but it is verified
					// against the unstuffed data.
					if (CheckCheckSum(TelegramBase.GetCheckSum(dataToProcess), teleData, out chkSumType)) // verify checksum
					{
						ITelegramType0 tele = TelegramType0Impl.CreateTeleOutOfReceivedData(teleData);

                        DoSerialTeleLogForReceivedTele(tele);

                        // Hermes data whose first byte has a high nibble set is kept out of the
                        // tele log, and its fake ACK log entry is skipped too. It is still
                        // acknowledged and forwarded.
                        if (tele.Instruction == Type0_Instruction.HERMES_DATA_INSTR && (tele.TelegramData[0] & 0xF0) > 0) // don't log raw z hermes data
                        {}
                        else
                        {
						DoTeleLogForReceivedTele(tele);

						// Logs an ACK as if sent, because real ACKs are never written to the tele
						// log by SendTelegram.
						if (CheckIfWeNeedToSendAckForTele(chkSumType, tele))
							DoFakeAckTeleSentLogForReceivedTele(tele);
                        } 
						if (CheckIfWeNeedToSendAckForTele(chkSumType, tele))
							this.SendAckForTelegram(chkSumType, tele);

						this.OnReceivedData(chkSumType, tele);

						_logger.Debug("ProcessReceivedTelegram end - forwarded");
					}
					else
						_logger.Debug("ProcessReceivedTelegram end - WRONG CHECKSUM");
				}
				else
					_logger.Debug("ProcessReceivedTelegram end - WRONG TELEGRUM TYPE");
			}
			catch (Exception ex)
			{
				_logger.ErrorException("ProcessReceivedTelegram end - EXCEPTION", ex);
				throw ex;
			}
		}

        protected void OnReceivedData(ChkSumType chkSumType, ITelegramType0 tele)
		{
			// Once a CRC host login has been seen, the flag stays set for the life of this object;
			// nothing shown resets it.
			if (tele.Instruction == Type0_Instruction.HOST_LOGIN_INSTR
			    && chkSumType == ChkSumType.CRC) // only use this value if Checksum is CRC, since this indicates communication over the OM-Network
				this._connectedToOMNetwork = true;
		
			if ( ReceivedData !=null )
			{	
                // Telegrams are passed to listeners only over CRC after an OM-network login.
                // XMT_ROUTER telegrams are the exception and always go through.
                if (this._connectedToOMNetwork && chkSumType == ChkSumType.CRC 
                    || tele.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
				      ReceivedData(this, new ReceivedTelegram_EventArgs(tele));
			}

		}
		
		
		private void SendAckForTelegram(ChkSumType chkSumType, ITelegramType0 tele)
		{
            CompressibleTelegram ackTele = new CompressibleTelegram(tele.SerialNumber, Type0_Instruction.ACK_INSTR);
			ackTele.TelegramNumber = tele.TelegramNumber;
			// SUM is used only when the incoming telegram was SUM and there has been no OM-network
			// login; in every other case the ACK uses CRC.
			if(chkSumType == ChkSumType.SUM && !this._connectedToOMNetwork)
				ackTele.CheckSumCalculator = SumCheckSumCalculator.Instance;
			else
				ackTele.CheckSumCalculator = CrcCheckSumCalculator.Instance;
				
			
			SendTelegram(ackTele, 0);
		}

		internal bool CheckIfWeNeedToSendAckForTele(ChkSumType chkSumType, ITelegramType0 tele)
		{
			bool sntAck=false;
			if (tele.Instruction != Type0_Instruction.ACK_INSTR && 
				tele.Instruction != Type0_Instruction.NAK_INSTR &&
				tele.Instruction != Type0_Instruction.BOOT_REQUEST)
			{
				// ACK, NAK and BOOT_REQUEST are never acknowledged, and a host login is
				// acknowledged only when it arrived with a CRC.
				if ((tele.Instruction == Type0_Instruction.HOST_LOGIN_INSTR && chkSumType == ChkSumType.CRC) || tele.Instruction != Type0_Instruction.HOST_LOGIN_INSTR)
				{
					sntAck=true;
				}
			}
			return sntAck;
		}

		private void DoTeleLogForReceivedTele(ITelegramType0 tele)
		{
			if (_teleLogFile == null)
				return;

			// Sets the sensitivity flag before writing, so the log writer can hide the content.
			Type0_Utils.CheckAndSetSensitivity(tele); // may be telegram is relayed or sensitive data was send
			// be sure the tele log cache remains small
			_teleLogFile.WriteReceivedTele(tele);
		}

		private void DoFakeAckTeleSentLogForReceivedTele(ITelegramType0 tele)
		{
			if (_teleLogFile == null)
				return;

			ITelegramType0 ackTele = ProtocolFactory.CreateTelegramType0(tele.SerialNumber, Type0_Instruction.ACK_INSTR);
			ackTele.TelegramNumber = tele.TelegramNumber;

			// be sure the tele log cache remains small
			_teleLogFile.WriteSendTele(ackTele);
		}

        private void DoSerialTeleLogForReceivedTele(ITelegramType0 tele)
        {
            if (_serialTeleLogFile == null)
                return;

            Type0_Utils.CheckAndSetSensitivity(tele); 
            _serialTeleLogFile.WriteReceivedTele(tele);
        }

		private static void DoFuncLogForIncommingData(byte[] dataToProcess)
		{
			if (_logger.IsDebugEnabled)
			{
				// Offsets 6 and 7 are read from the unstuffed frame, so a doubled DLE earlier in the
				// frame does not shift them.
				byte[] unstuffed = TelegramBase.RemoveDLEDoubleing(dataToProcess);
				if (unstuffed[6] == 8 && (unstuffed[7] & 0x01) == 1) // Sensitive information received, do not print here
				{
					if ((unstuffed[7] & 0x80) == 0x80)
						_logger.Debug("receivedTele: Sensitive compressed information");
					else
						_logger.Debug("receivedTele: Sensitive information");
				}
				else if (unstuffed[6] == 34 && unstuffed[7] == 0xFD)
				{
					_logger.Debug("receivedTele: ENCRYPTED INFORMATION");
				}
				else
				{
					StringBuilder sb = new StringBuilder(dataToProcess.Length*2);
					for (int i = 0; i < dataToProcess.Length; i++)
					{
						sb.Append(dataToProcess[i].ToString("X"));
						sb.Append(" ");
					}
					_logger.Debug("receivedTele: " + sb);
				}
			}
		}

        /// <summary>
        /// Synchronized, and this also serializes ACKs sent from the read thread with sends from
        /// other threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void SendTelegram(ICompressibleTelegram telegramToSend, int retryCounter)
		{
			try
			{
				if (telegramToSend != null)
				{
					/****************************************************************
					 * prepare and build the hex stream to send to the master device *
					 * transmit it over the serial port                              *
					 ****************************************************************/
					byte[] telegrammBuffer = telegramToSend.BuildTelegram();


					// do not log ACKs since this will cause unwanted responses from the sendTele log writer
					if (telegramToSend.Instruction != Type0_Instruction.ACK_INSTR)
					{
						DoTeleLogForOutgoingTele(telegramToSend);
					}

                    DoSerialLogForOutgoingTele(telegramToSend);


					// If the port is missing or closed, the telegram is still logged but silently
					// not sent.
					if (this._port != null)

						lock (_port)
						{
							if (_port.IsOpen)
							{
								_port.Write(telegrammBuffer, 0, telegrammBuffer.Length);
                                if (_logger.IsDebugEnabled)
                                {
                                    StringBuilder sb = new StringBuilder(telegrammBuffer.Length*3);
									if (telegramToSend.Data.Sensitive)
										sb.Append(" Sensitive data");
									else
										for (int i = 0; i < telegrammBuffer.Length; i++)
										{
											sb.Append(telegrammBuffer[i].ToString("X"));
											sb.Append(" ");
										}

									if (telegramToSend is CompressibleTelegram)	
										{
										string chksumType = ((CompressibleTelegram) telegramToSend).CheckSumCalculator is
										                    CrcCheckSumCalculator
										                    	? "CRC"
										                    	: "SUM";
										_logger.Debug("ProtocolFramer20.SendTelegram using " + chksumType + ": " + sb.ToString());
										}
									else
									_logger.Debug("ProtocolFramer20.SendTelegram using: " + sb.ToString());
								}
							}
						}
				}
			}
			catch (Exception)
			{
			}
		}

		private void DoTeleLogForOutgoingTele(ITelegramType0 telegramToSend)
		{
			if (_teleLogFile != null)
				_teleLogFile.WriteSendTele(telegramToSend);
		}

        private void DoSerialLogForOutgoingTele(ICompressibleTelegram telegramToSend)
        {
            if (_serialTeleLogFile != null)
                _serialTeleLogFile.WriteSendTele(telegramToSend);
        }


		#region ICommunication Members

		public event ReceivedDataEventHandler ReceivedData;

		public SerialPort SerialPort
		{
			get { return _port; }
		}

	    public int Baudrate
	    {
	        get { return this._baudrate; }
	    }

	    public void Dispose()
		{
			_logger.Debug("ProtocolFramer20.Dispose");

			// need to stop the receiver thread
			if (_port != null)
			{
				try
				{
					// Closing the port ends the read loop, because IsOpen becomes false or Read
					// throws, so the Join can return.
					_port.Close();
					if (this._readThread != null)
						this._readThread.Join();

					_port = null;
					_readThread = null;
				}
				catch (Exception ex)
				{
					_logger.Error("ProtocolFramer20.Dispose - Not able to close Port. ex=" + ex);
				}
			}

			if (_receivedBuffer != null)
			{
				_receivedBuffer.Clear();
				_receivedBuffer = null;
			}


			if (_teleLogFile != null)
				_teleLogFile = null;

            if (_serialTeleLogFile != null)
                _serialTeleLogFile = null;


		    GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer calls Dispose, which may then touch a port that has already been
		/// finalized; any error is caught and logged.
		/// </summary>
		~ProtocolFramer20()
		{
			Dispose();
		}

		#endregion

		#region ControlledFlag_Communication Members

		public bool Open()
		{
			OpenPort();
			// Throws if the constructor failed and the port is null, or after Dispose has set the
			// port to null.
			return _port.IsOpen;
		}

		public void Close()
		{
			Dispose();
		}

		public bool IsOpen
		{
			get { return _port.IsOpen; }
		}

		#endregion


		#region TeleLogWriter

		public IZalmetroTeleLogfileWriter TeleLogWriter
		{
			set { _teleLogFile = value; }
		}

        public IZalmetroTeleLogfileWriter SerialTeleLogWriter
        {
            set { _serialTeleLogFile = value; }
        }

		#endregion
	} // end class
} // end namespace
