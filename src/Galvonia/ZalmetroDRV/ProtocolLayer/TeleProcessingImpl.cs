/*
 * Wraps an IProtocolHandler: it subscribes to the handler's events and initializes it in the
 * constructor, then re-raises those events to its own subscribers. Incoming telegrams are logged,
 * with a masked copy for sensitive data, and posted through the input synchronization context to
 * OnReceivedTelegram. That method turns Hermes data, and power-on telegrams whose third data byte
 * is 0xE0, into command blocks raised through Received, and passes every other telegram on through
 * ReceivedTelegram. For sending, over-long telegrams are split, and Hermes command blocks are
 * packed into HERMES_DATA_INSTR telegrams. Dispose unsubscribes from the handler and disposes it.
 */
using System;
using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.Utils;
using NLog;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
	using Hermes = GALVONIA.ZalmetroDRV.Utils.Hermes;
	internal class TeleProcessingImpl :IOMComm, Utils.Hermes.IHermesCommChannel
	{	
		private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.ProtocolLayer.TeleProcessingImpl");

		/// <summary>
		/// Dispose sets this to null, so any later Send fails inside its try block and is only
		/// logged.
		/// </summary>
		protected IProtocolHandler _ProtocolHandler =null;
		private readonly IInputDataSynchronizationContext _inputContext;

		// Events
		public event EventHandler<ReceivedTelegramEventArgs>			ReceivedTelegram;
		public event EventHandler											Connected;
		public event ConnectingEventHandler								ConnectingStateChanged;
		public event EventHandler											ConnectionLost;
		public event EventHandler<ErrorProviderEventArgs>				ErrorProvider;

		private bool			_isDisposed = false;

		/// <summary>
		/// If subscribing or Init throws, Dispose detaches and disposes the handler before the
		/// exception is rethrown.
		/// </summary>
		internal TeleProcessingImpl(IProtocolHandler protocolHandler, IInputDataSynchronizationContext inputContext)
		{
			try
			{
				_logger.Debug("TeleProcessingImpl.TeleProcessingImpl start; protocolHandler={0}",
									protocolHandler);
				_inputContext = inputContext;
				_ProtocolHandler = protocolHandler;
				_ProtocolHandler.ReceivedTelegram	+= new ReceivedTelegram_Delegate(_ProtocolHandler_ReceivedTelegram);
				_ProtocolHandler.Connected			+= new Connected_Delegate(_ProtocolHandler_Connected);
				_ProtocolHandler.ConnectingStateChanged	+= new ConnectingEventHandler(_ProtocolHandler_ConnectingStateChanged);
				_ProtocolHandler.ErrorProvider		+= new ErrorProvider_Delegate(_ProtocolHandler_ErrorProvider);
				_ProtocolHandler.Init();	

				_logger.Debug("TeleProcessingImpl.TeleProcessingImpl end");
			}
			catch( Exception e)
			{
				Dispose();
				_logger.Fatal("TeleProcessingImpl.TeleProcessingImpl {0}", e);
				throw e;
			}
		}

		/// <summary>
		/// Dispose suppresses finalization and ignores repeat calls, so this only does work for
		/// instances that were never disposed.
		/// </summary>
		~TeleProcessingImpl()
		{
			try
			{
				Dispose();
			}
			catch( Exception e)
			{
				_logger.Fatal("TeleProcessingImpl.~TeleProcessingImpl {0}", e);
			}
		}

		#region public methods
		/// <summary>
		/// Exceptions are logged and swallowed, so callers are not told when a send fails.
		/// </summary>
		public void Send(ITelegram tele)
		{
			try
			{
				if( _logger.IsDebugEnabled )
				{
					// The low bit of the first data byte marks a sensitive Hermes payload. It is
					// the same flag that Send(int, ...) writes into each packet, and its content
					// is kept out of the log.
					ITelegramType0 sensitiveTele = tele as ITelegramType0;
					if(	sensitiveTele != null
						&& sensitiveTele.Instruction == Type0_Instruction.HERMES_DATA_INSTR
						&& sensitiveTele.TelegramData.Length > 0
						&& (sensitiveTele.TelegramData[0] & 0x01) == 0x01)
						_logger.Debug("TeleProcessingImpl.Send start; tele=ENCRYPTED INFORMATION");
					else
						_logger.Debug("TeleProcessingImpl.Send start; tele=" + tele.ToString());
				}
				if( tele.IsValid )
					_ProtocolHandler.Send(tele);	
				else
				{
					// Telegrams failing IsValid are sent as their Split parts in order. A null
					// result means the command cannot be split, and the resulting exception ends
					// up in the catch.
					IList<ITelegram> col = tele.Split();
					if( col == null )
					{
						const string msg = "An internal command was to long to be transmittable in an ITelegramType0!!!!";		
						throw new Exception(msg);
					}
					else
						foreach( ITelegram t in tele.Split() )
							_ProtocolHandler.Send(t);
				}
				_logger.Debug("TeleProcessingImpl.Send end");
			}
			catch( Exception e)
			{
				_logger.Fatal("TeleProcessingImpl.Sendl {0}", e);
			}
		}

		#endregion

		#region IDisposable
		public void Dispose()
		{
			// The flag is set before any work, so repeated or re-entrant calls return at once.
			if (!_isDisposed)
			{
				_isDisposed = true;
			
				try
				{
					_logger.Debug("TeleProcessingImpl.Dispose start");
					if (_ProtocolHandler != null)
					{
						// Removing a newly created delegate works because delegates compare equal
						// by target and method.
						_ProtocolHandler.ReceivedTelegram	-= new ReceivedTelegram_Delegate(_ProtocolHandler_ReceivedTelegram);
						_ProtocolHandler.Connected			-= new Connected_Delegate(_ProtocolHandler_Connected);
						_ProtocolHandler.ConnectingStateChanged -= new ConnectingEventHandler(_ProtocolHandler_ConnectingStateChanged);
						_ProtocolHandler.ErrorProvider		-= new ErrorProvider_Delegate(_ProtocolHandler_ErrorProvider);
						_ProtocolHandler.Dispose();	
						_ProtocolHandler = null;
					}
			
					GC.SuppressFinalize(this);

					_logger.Debug("TeleProcessingImpl.Dispose end");
				}
				catch( Exception e)
				{
					_logger.Fatal("TeleProcessingImpl.Dispose {0}", e);
				}
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Masking applies only to the log entry. The original telegram is what gets posted to the
		/// input context.
		/// </summary>
		private void _ProtocolHandler_ReceivedTelegram( ReceivedTelegram_EventArgs e)
		{
			try
			{
				bool bLogTagData = false;

				if(	(e.Telegram.Instruction == Type0_Instruction.TAG_DATA_INSTR)	// PLEX Instruction
					&&
					(e.Telegram.TelegramData[0] == 0xfD))						// PLEX Replacement Byte
				{
					bLogTagData = true;
				}
				if(	(e.Telegram.Instruction == Type0_Instruction.HERMES_DATA_INSTR)	// HERMES Instruction
					&&
					((e.Telegram.TelegramData[0] & 0x01) == 0x01))					// HERMES Sensitive Data
				{
					bLogTagData = true;
				}

				if(bLogTagData)
				{
					// Replace tag data with "ENCRYPTED INFORMATION"
					byte[] enc = new byte[] { 0x45, 0x4E, 0x43, 0x52, 0x59, 0x50, 0x54, 0x45, 0x44,
											  0x20, 0x49, 0x4E, 0x46, 0x4F, 0x52, 0x4D, 0x41, 0x54,
											  0x49, 0x4F, 0x4E };

					// This copy keeps only the instruction and telegram number, with the payload
					// replaced by the fixed bytes above, and is used only for logging.
					ITelegramType0 LocalTele = ProtocolFactory.CreateTelegramType0();
					LocalTele.Instruction = e.Telegram.Instruction;
					LocalTele.TelegramNumber = e.Telegram.TelegramNumber;
					LocalTele.Data.Add(ProtocolFactory.CreateCommand(enc));
							
					_logger.Debug("TeleProcessingImpl._ProtocolHandler_ReceivedTelegram start; tele={0}",
									LocalTele);
				}
				else
				{
					_logger.Debug("TeleProcessingImpl._ProtocolHandler_ReceivedTelegram start; tele={0}",
									e.Telegram);
				}

				// Dispatch telegram to application thread (TELEBLK)
				_inputContext.PostTelegram(OnReceivedTelegram, e.Telegram);

				_logger.Debug("TeleProcessingImpl._ProtocolHandler_ReceivedTelegram end");
			}
			catch( Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl._ProtocolHandler_ReceivedTelegram {0}", ex);
			}
		}

		/// <summary>
		/// Runs through the input synchronization context. Power-on telegrams with fewer than 3
		/// data bytes are dropped, because the routing test reads the byte at index 2.
		/// </summary>
		private void OnReceivedTelegram(ITelegram telegram)
		{
			ITelegramType0 tele0 = telegram as ITelegramType0;
			if (tele0 != null)
			{
				if (tele0.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR
						&& tele0.TelegramData.Length < 3)
				{
					_logger.Error("Received PowerOn-telegram with only " + tele0.TelegramData.Length + " data. Ignored!");
					return;
				}
				// DataBlockPacketizer packages Instruction HERMES_DATA_INSTR into blocks in
				// according to CommandBlockPacketizer protocol. 
				if(	tele0.Instruction == Type0_Instruction.HERMES_DATA_INSTR ||
					tele0.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR &&
					tele0.TelegramData[2] == 0xE0)
				{
					// This is reached for every HERMES_DATA_INSTR telegram and for power-on
					// telegrams whose third byte is 0xE0, because && binds tighter than ||. Only
					// the power-on case announces the client before its blocks are raised.
					if (tele0.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
						OnClientConnected(tele0.SerialNumber);

					// Raise Received event for each block in the datablock
					IList<Hermes.RawCommandBlock> blocks = Hermes.RawCommandBlock.GetCommandBlocks(tele0);
					// Routed telegrams never reach ReceivedTelegram, even when Received has no
					// subscribers.
					if (Received != null)
					{
						Received(this, new Hermes.CommandBlocksReceivedEventArgs(tele0.SerialNumber, blocks));
					}
					return;
				}
			}
			if (ReceivedTelegram != null) // Pass other telegrams unconcerned
				ReceivedTelegram(this, new ReceivedTelegramEventArgs(telegram));
		}

		private void OnClientConnected(int serialNumber)
		{
			if (_clientConnected != null)
				_clientConnected(this, new Hermes.ClientConnectedEventArgs(serialNumber));
		}

		/// <summary>
		/// Each connect raises ConnectionLost first and then Connected.
		/// </summary>
		private void _ProtocolHandler_Connected( EventArgs e)
		{
			try
			{
				_logger.Debug("TeleProcessingImpl._ProtocolHandler_Connected start");
				
				if(ConnectionLost != null)
					ConnectionLost(this, System.EventArgs.Empty);
				if(Connected != null)
					Connected(this, e);

				_logger.Debug("TeleProcessingImpl._ProtocolHandler_Connected end");
			}
			catch( Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl._ProtocolHandler_Connected {0}", ex);
			}
		}

		private void _ProtocolHandler_ConnectingStateChanged(object sender, ConnectingEventArgs e)
		{
			_logger.Debug("TeleProcessingImpl._ProtocolHandler_ConnectingStateChanged " + e.State);
			
			if(ConnectingStateChanged != null)
				ConnectingStateChanged(this, e);
		}

		/// <summary>
		/// Without ErrorProvider subscribers, the error's exception is thrown, logged as fatal, and
		/// rethrown to the protocol handler.
		/// </summary>
		private void _ProtocolHandler_ErrorProvider( ErrorProviderEventArgs e )
		{
			try
			{
				_logger.Debug("TeleProcessingImpl._ProtocolHandler_ErrorProvider start; exception={0}",
								e.Exception);
				
				if(ErrorProvider != null)
				{
						ErrorProvider(this, e);
						_logger.Info("TeleProcessingImpl._ProtocolHandler_ErrorProvider ErrorInfo sent; msg={0}",
										e.ErrorMessage);
				}
				else
					throw e.Exception;
			
				_logger.Debug("TeleProcessingImpl._ProtocolHandler_ErrorProvider end");
			}
			catch(Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl._ProtocolHandler_ErrorProvider {0}", ex);
				throw ex;
			}
		}
		#endregion

		#region IHermesComm Members

		/// <summary>
		/// The sensitive flag is computed over all blocks together. If any one of three blocks is
		/// sensitive, every telegram from this call starts with 0x01.
		/// </summary>
		public void Send(int receiverId, IEnumerable<Hermes.RawCommandBlock> commandBlocks)
		{
			Hermes.BlockPacketizer packetizer = new Hermes.BlockPacketizer();
			packetizer.Enqueue(commandBlocks);
			bool hasSensitiveParam = false;
			foreach (Hermes.RawCommandBlock command in commandBlocks)
			{
				if (command.Sensitive)
				{
					hasSensitiveParam = true;
					break;
				}
			}
      
			while (!packetizer.IsEmpty)
			{
				// Length of the DataBlock is based on the ZalmetroDRV IDRStdSpec.
				List<Byte> data = new List<Byte>(64);
				data.Add((byte)(hasSensitiveParam ? 0x01 : 0x00));
				// Each packet starts with the flag byte and is filled by GetPacket with 238 as its
				// size argument. The loop produces one telegram per packet until the queue is
				// empty.
				packetizer.GetPacket(data, 238);
				
				ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(receiverId, Type0_Instruction.HERMES_DATA_INSTR);
				ICommandList cl = ProtocolFactory.CreateCommandList();
				ICommand cmd = ProtocolFactory.CreateCommand(data);
				cl.Add(cmd);
				tele.Data = cl;
				// This goes through Send(ITelegram), so sensitive packets are masked in its debug
				// log.
				this.Send(tele);
			}
		}

		/// <summary>
		/// Always returns null.
		/// </summary>
		System.Net.IPAddress Hermes.IHermesComm.GetIPAddress(int receiverId)
		{
			return null;
		}

		public event EventHandler<Hermes.CommandBlocksReceivedEventArgs> Received;

		#endregion

		#region IHermesCommChannel Members

		public void DisconnectClient(int serialNumber)
		{
			// Don't disconnect the MD60
		}

		/// <summary>
		/// The backing field lets OnClientConnected raise the event, and the public accessors
		/// forward to it.
		/// </summary>
		private event EventHandler<Hermes.ClientConnectedEventArgs> _clientConnected;
		public event EventHandler<Hermes.ClientConnectedEventArgs> ClientConnected
		{
			add { _clientConnected += value; }
			remove { _clientConnected -= value; }
		}

		#endregion
	}
}
