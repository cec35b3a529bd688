/*
 * Routes driver-internal telegrams between callers, the communication framer and a list of
 * per-serial-number device objects. Outgoing telegrams go through Send, which finds or creates the
 * target device and passes the telegram to the send worker. Incoming telegrams arrive through the
 * framer's ReceivedData event. They are then dispatched to the router entry, to the worker
 * (ACK/NAK) or to a device, which is created on first contact if needed. Communicator must be set
 * before Init. Init adds the router device, opens the port and starts the 500 ms timer that drives
 * the worker. Dispose tears all of this down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using NLog;

using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.ProtocolLayer.Device;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    /// <summary>
    /// Diese Klasse verwaltet alle drv interne Telegramme
    /// </summary>
    internal class ProtocolHandler : IProtocolHandler, IDisposable, ITelegramSenderRepository
    {
        ///All known Devices
        private ArrayList _deviceList = ArrayList.Synchronized(new ArrayList());

        ///The (outside) logfilewriter
        private IZalmetroTeleLogfileWriter _teleLogWriter = null;

        ///The (outside) logfilewriter
        private IZalmetroTeleLogfileWriter _serialTeleLogWriter = null;

        /// Represents the method that will handle the ReceivedTelegram event of a ProtocolHandler
        public event ReceivedTelegram_Delegate ReceivedTelegram;

        /// Represents the method that will handle the Conntected event of a ProtocolHandler
        public event Connected_Delegate Connected;

        /// Raised after the connecting state of the communicator changed.
        public event ConnectingEventHandler ConnectingStateChanged;
        
        /// Represents the method that will handle the ErrorProvider event of a ProtocolHandler
        public event ErrorProvider_Delegate ErrorProvider;

        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.ProtocolLayer.ProtocolHandler");            

		/// Timer-intervall
		int _timerInterval = 500;

        /// The worker that sends telegrams
        TelegramSendWorker _worker = new TelegramSendWorker();

        ///Interface name is used for sending datagrams/telegrams depending on Derby or Router
        ICommunication _protocolFramer ;

        ///Timer for timeouting
        System.Threading.Timer _timer;

        /// <summary>
        /// Set at the very start of Dispose. From then on RiseErrorProvider_Event neither rethrows
        /// handler exceptions nor throws when no handler is subscribed.
        /// </summary>
        bool _disposed = false;

        #region CONSTRUCTOR 

        /// default constructor
        public ProtocolHandler()
        {
        }
        #endregion CONSTRUCTOR

        #region Startup / Stop Methods

        /// 
        /// Init all needed variables, if it is NOT NECESSARY to initialize the com port externally
        /// 
        public void Init()
        {
            _logger.Debug("ProtocolHandler.Init start");
            
            try
            {
                // Communicator must have been assigned first; otherwise the error path below is
                // taken.
                if (_protocolFramer != null)
                {
                    // Everything below runs only for a closed port. A second Init on an open port
                    // only logs, so no second router entry is added.
                    if (!_protocolFramer.IsOpen)
                    {
                        DeviceBase tmpDevice = null;
                        // The router device gets serial 0. Being added first, it sits at index 0
                        // of the list, which the receive handler reads as the router entry.
                        tmpDevice = new RouterDevice20(0, _protocolFramer, this);

                        lock (_deviceList.SyncRoot)
                        {
                            _deviceList.Add(tmpDevice);
                        }
                        _logger.Debug("ProtocolHandler.Init open the com port");
                        _protocolFramer.Open();

                        // The timer and worker start only after Open returns. If Open throws, the
                        // catch reports it and neither starts, although the router entry is
                        // already in the list.
                        StartTimer();
                        InitSendWorker();
                    }
                    else
                    {
                        _logger.Debug("Init com port already open");
                    }
                }
                else
                {
                    _logger.Fatal("ProtocolHandler.Init: Communicator for the ProtocolHandler not set.");
                    // With no ErrorProvider subscriber this call throws. The catch below then
                    // reports again, and that second call throws out of Init.
                    RiseErrorProvider_Event(new ErrorProviderEventArgs(new ArgumentNullException("Communicator", "ProtocolHandler.Init please set the Communicator for the ProtocolHandler.")));
                }
            }
            catch (Exception e)
            {
                _logger.Fatal("Init exception" + e.ToString());
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e, "ProtocolHandler.Init " + e.ToString()));
            }
            _logger.Debug("ProtocolHandler.Init end");
        }

        internal void InitSendWorker()
        {
            // Passes this handler to the worker. Init calls this only after the port is open.
            _worker.Init(this);
        }

        #endregion Startup / Stop Methods

        #region Send Methods

        private void SendInternal(ITelegram tele)
        {
            // Every outgoing telegram goes through the send worker, never straight to the framer.
            _worker.Send(tele);
        }

        /// Sends a telegram to a third party
        /// <param name="tele">the telegram to send </param>
        public void Send(ITelegram tele)
        {
            _logger.Debug("ProtocolHandler.Send(ITelegram) start");
            try
            {
                // Sending ACK or NAK is rejected. The throw lands in the catch below and is
                // reported through ErrorProvider rather than reaching the caller directly.
                if (tele is ITelegramType0)
                {
                    Type0_Instruction instr = ((ITelegramType0)tele).Instruction;
                    if (instr == Type0_Instruction.ACK_INSTR || instr == Type0_Instruction.NAK_INSTR)
                    {
                        _logger.Error("It's not allowed to send an ACK instruction or a NACK instruction!");
                        throw new Exception("It's not allowed to send an ACK instruction or a NACK instruction!");
                    }
                }
                DeviceBase tmpDevice = GetDevice(tele.SerialNumber);
                if(tmpDevice == null)
                {
                    // Only this serial range creates a device on the fly. For example, serial
                    // 51234 gets a new OMBDevice and is sent, while serial 60000 is reported as
                    // unknown and not sent.
                    if(tele.SerialNumber >= 50000 && tele.SerialNumber <= 58999) // create new OMB device
                    {
					    tmpDevice = new OMBDevice(tele.SerialNumber, _protocolFramer, this);
					    _logger.Debug("ProtocolHandler.Send - adding new OMB Device");
					    lock (_deviceList.SyncRoot)
					    {
						    _deviceList.Add(tmpDevice);
					    }
                        SendInternal(tele);
                    }
                    else
                    {
                        String errorMessage = String.Format("No device with this serial number {0}. Can also happen if the router was reseted.", tele.SerialNumber);
                        _logger.Error("Send(ITelegram)" + errorMessage);
                        RiseErrorProvider_Event(new ErrorProviderEventArgs(new ArgumentNullException("ProtocolHandler.Send: serialNumber does not exist", errorMessage), "ProtocolLayer.Send(ITelegram)"));
                    }
                }
                else
                {   // just send the telegram
                    SendInternal(tele);
                }
            }
            catch(Exception ex)
            {
                _logger.ErrorException("ProtocolHandler.Send(ITelegram) exception: "+ex.ToString(), ex);
                RiseErrorProvider_Event(new ErrorProviderEventArgs(ex, "ProtocolHandler.Send"));
            }
            _logger.Debug("ProtocolHandler.Send(ITelegram) end");
        }

        #endregion Send Methods

        #region Event Methods

        /// <summary>
        /// Linear search under the list lock that returns the first device with a matching serial.
        /// It returns null when nothing matches or when the search throws.
        /// </summary>
        private DeviceBase GetDevice(int serialnumber)
        {
            _logger.Debug("ProtocolHandler.GetDevice - start");
            try
            {
                DeviceBase devRet = null;
                if (_deviceList != null)
                {
                    lock (_deviceList.SyncRoot)
                    {
                        for (int i = 0; i < _deviceList.Count; i++)
                        {
                            DeviceBase dev = _deviceList[i] as DeviceBase;

                            if (dev.SerialNumber == serialnumber)
                            {
                                devRet = dev;
                                break;
                            }
                        }
                    }
                }
                _logger.Debug("ProtocolHandler.GetDevice - end");
                return devRet;
            }
            catch (Exception e)
            {
                _logger.Error("ProtocolHandler.GetDevice serialnumber=" + serialnumber.ToString() + " ex=" + e.ToString() + "\nStackTrace = " + e.StackTrace);
                return null;
            }
        }


        /// <summary>
        /// Handler for the framer's ReceivedData event, running on whatever thread the framer
        /// raises it from.
        /// </summary>
        private void ProtocolFramer_ReceivedTelegram_Event(object sender, EventArgs e)
        {
            // The framer is expected to deliver ReceivedTelegram_EventArgs; any other type throws
            // here, outside the try.
            ReceivedTelegram_EventArgs args = (ReceivedTelegram_EventArgs)e;
            bool processed = false;
            _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event snr=" + args.Telegram.SerialNumber.ToString() + "; instr=" + args.Telegram.Instruction);
            try
            {
                // processed becomes true only in the router branch. ACK and NAK leave it false, so
                // they also reach the device lookup below.
                switch (args.TelegramType0Data.Instruction)
                {
                    case TelegramType0.Instructions.HOST_LOGIN_INSTR:
                    case TelegramType0.Instructions.XMT_ROUTER_INSTR:
                        DeviceBase routerDevice;
                        lock (_deviceList.SyncRoot)
                        {
                            // Index 0 is the router entry added by Init.
                            routerDevice = (DeviceBase)_deviceList[0];
                            if (args.TelegramType0Data.Instruction == TelegramType0.Instructions.HOST_LOGIN_INSTR && _deviceList.Count > 1 )
                            {
                                //Kommt vom Terminal, ergo Router and OMT gone
                                _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - Removing devices because of HOST_LOGIN_INSTR");
                                // A host login keeps only the router entry and drops every device
                                // created since, so they are rebuilt on their next telegram.
                                _deviceList.RemoveRange(1,_deviceList.Count-1);
                            }
                        }
                        //forwards telegram to Device
                        //This only works, if there is only one device connected to the router,
                        // if there can be more than one device, one have to look at the deviceno.
                        if (routerDevice.SerialNumber == 0 || routerDevice.SerialNumber == args.Telegram.SerialNumber)
                        {
                            // Taken while the router entry still has serial 0 or matches the
                            // sender. The telegram is marked processed, so the device lookup below
                            // is skipped.
                            routerDevice.ReceivedTelegramType0(args.Telegram);
                            processed = true;
                        }
                        // New POCKET-IT-Device detected
                        if (!processed && args.TelegramType0Data.Instruction == TelegramType0.Instructions.HOST_LOGIN_INSTR && routerDevice.SerialNumber != args.Telegram.SerialNumber)
                        {
                            // A login whose serial differs from a non-zero router serial is
                            // announced as a new RS232 device instead of being handled here.
                            _logger.Info("New Rs232-device: " + args.Telegram.SerialNumber);
                            ZalmetroDRVFacade.NewRs232Device();
                        }
                        break;

                    case TelegramType0.Instructions.ACK_INSTR:
                        // The worker matches the acknowledgement by serial and telegram number.
                        _worker.ReceivedAck(args.Telegram.SerialNumber,args.Telegram.TelegramNumber);
                        break;
                    case TelegramType0.Instructions.NAK_INSTR:
                        // The first data byte is cast to the NAK reason.
                        _worker.ReceivedNak(args.Telegram.SerialNumber, args.Telegram.TelegramNumber, (NakReason)args.Telegram.TelegramData[0]);
                        break;
                }
                if (!processed)
                {
                    // Any telegram not taken by the router branch is forwarded to its device if
                    // one exists.
                    DeviceBase currDevice = GetDevice(args.TelegramType0Data.SerialNumber);

                    if (currDevice != null)
                    {
                        _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - forwarding tele to device. snr=" + args.Telegram.SerialNumber.ToString() + " instr=" + args.Telegram.Instruction);
                        currDevice.ReceivedTelegramType0(args.Telegram);
                    }
                    else // check if it's a new device
                        if (args.TelegramType0Data.Instruction == TelegramType0.Instructions.GALVONIA_POWER_ON_INSTR || args.TelegramType0Data.Instruction == TelegramType0.Instructions.RF_PRINTER_STATUS_INSTR)
                    {
                        _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - creating new device for tele handling.");

						// The device kind is chosen by the length of the power-on or
						// printer-status data. Exactly 5 data bytes creates an OMTDevice. Any
						// other length creates a HermesDevice if its power-on check passes,
						// otherwise a HandHeldDevice.
						if (args.TelegramType0Data.Data.Length != 5 && (args.TelegramType0Data.Instruction == TelegramType0.Instructions.GALVONIA_POWER_ON_INSTR || args.TelegramType0Data.Instruction == TelegramType0.Instructions.RF_PRINTER_STATUS_INSTR)) // new format including hardware capabilites => HERMES device 
						{
							if(HermesDevice.IsHermesDevicePowerOnINSTR(args.TelegramType0Data))
							{
								currDevice = new HermesDevice(args.TelegramType0Data.SerialNumber, _protocolFramer, this);
								if(HermesDevice.IsCompressionAvailableForHermes(args.TelegramType0Data))
								{
									// Even when the device reports compression,
									// SupportsCompression is set to false below.
									_logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - compression available on device with snr=" + args.TelegramType0Data.SerialNumber + ".");

                                    _logger.Debug("Compression turned off from ZalmetroDRV");
                                    ((HermesDevice)currDevice).SupportsCompression = false;
								}
								else
									_logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - compression not available on device with snr=" + args.TelegramType0Data.SerialNumber + ".");
							}
							else
								currDevice = new HandHeldDevice(args.TelegramType0Data.SerialNumber, _protocolFramer, this);
						}
						else // ZALMETRO1.1+ => ZALMETRO3.1+ device
						{
							currDevice = new OMTDevice(args.TelegramType0Data.SerialNumber, _protocolFramer, this);
						}

                        if(currDevice != null)
                        {
                            _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - adding new Device");
                            // Added before the telegram is processed, so the device can already be
                            // found while it handles this first telegram.
                            lock (_deviceList.SyncRoot)
                            {
                                _deviceList.Add(currDevice);
                            
                            }
                            _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - processing device tele");
                            // The telegram that created the device is also handed to it.
                            currDevice.ReceivedTelegramType0(args.Telegram);
                        }
                    }
                    else
                        _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - telegram ignored\n args.Telegram.Data.Length = " + args.TelegramType0Data.Data.Length.ToString());
                }
            }
            catch (Exception ex)
            {
                // Receive errors are only logged at Debug level and never reach ErrorProvider.
                _logger.Debug("ProtocolHandler.ProtocolHandler_ReceivedTelegram_Event ex=" + ex.ToString() + "\nStackTrace = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Raised with no subscriber, this does nothing, including no tele logging.
        /// </summary>
        internal void RiseReceivedTelegram_Event(ReceivedTelegram_EventArgs e)
        {
            try
            {
                if (ReceivedTelegram != null)
                {
                    // suppress ACK logging for empty printer status packages
                    if (e.TelegramType0Data.Instruction == TelegramType0.Instructions.HERMES_DATA_INSTR &&
                        (e.Telegram.TelegramData[0] & 0xF0) != 0)
                    {
                        DoTeleLogForReceivedTele(e.Telegram);
                        DoFakeAckTeleSentLogForReceivedTele(e.Telegram);
                    }
                    ReceivedTelegram(e);
                }
            }
            catch (Exception ex)
            {
                RiseErrorProvider_Event(new ErrorProviderEventArgs(ex, "ProtocolHandler.RiseReceivedTelegram_Event"));
            }
        }

        // TeleLogging
        internal void DoTeleLogForReceivedTele(ITelegramType0 tele)
        {
            if (_teleLogWriter == null)
                return;

			// The sensitivity flag is set on the telegram before the writer receives it.
			Type0_Utils.CheckAndSetSensitivity(tele);
            _teleLogWriter.WriteReceivedTele(tele);
        }

        // TeleLogging
        internal void DoFakeAckTeleSentLogForReceivedTele(ITelegramType0 tele)
        {
            if (_teleLogWriter == null)
                return;
            
            // Builds an ACK with the same serial and telegram number and writes it to the log as
            // if sent; nothing goes to the framer.
            ITelegramType0 ackTele = ProtocolFactory.CreateTelegramType0(tele.SerialNumber, Type0_Instruction.ACK_INSTR);

            ackTele.TelegramNumber = tele.TelegramNumber;

            _teleLogWriter.WriteSendTele(ackTele);
        }

        internal void RiseConnected_Event(EventArgs e)
        {
            try
            {
                if (Connected != null)
                    Connected(e);
            }
            catch (Exception ex)
            {
                RiseErrorProvider_Event(new ErrorProviderEventArgs(ex, "ProtocolHandler.RiseConnected_Event"));
            }
        }

        internal void RaiseConnectingStateChanged_Event(ConnectingEventArgs e)
        {
            if (ConnectingStateChanged != null)
                ConnectingStateChanged(this, e);
        }

        /// <summary>
        /// Always logs a warning first. A handler exception is rethrown unless disposed. With no
        /// handler and not disposed, the wrapped exception itself is thrown to the caller.
        /// </summary>
        internal void RiseErrorProvider_Event(ErrorProviderEventArgs e)
        {
            _logger.Debug("RiseErrorProvider_Event start:");
            string logmessage = "RiseErrorProvider_Event: {0}";

            _logger.Warn(logmessage, e.ToString());

            if (ErrorProvider != null)
            {
                try
                {
                    ErrorProvider(e);
                }
                catch (Exception ex)
                {
                    if (!_disposed)
                    {
                        _logger.FatalException("RiseErrorProvider_Event: Exception " + ex.ToString(), ex);
                        throw;
                    }
                    else
                    {
                        _logger.Warn("RiseErrorProvider_Event: Exception => Protocolhandler is disposed.");
                    }
                }
            }
            else
            {
                if (!_disposed)
                {
                    throw e.Exception;
                }
            }
            _logger.Debug("RiseErrorProvider_Event end:");
        }

        #endregion Event Methods

        #region TIMERROUTINES

        internal void StartTimer()
        {
            // Creates the timer only once. The first tick comes after one interval, then one every
            // interval (500 ms by default).
            if (_timer== null)
                _timer = new System.Threading.Timer (new TimerCallback(TimerRun),
                            null, _timerInterval, _timerInterval);
        }

        private void StopTimer()
        {
            if (_timer != null)
                if (_timer != null)
                    _timer.Change(Timeout.Infinite, 0);
        }

        void TimerRun(object o)
        {
            try
            {
                // The timer tick is what drives the worker's periodic processing.
                _worker.TimerFired();
            }
            catch(Exception ex)
            {
                // Exceptions are caught and logged so none escapes on the timer's thread-pool
                // thread.
                _logger.Warn("ProtocolHandler.TimerRun: ex= " + ex.ToString() + "; \nStackTrace = " + ex.StackTrace);
                if (ex.InnerException != null)
                {
                    _logger.Warn("\t\t\t\t\t InnerEx= " + ex.InnerException.ToString() + "; \nStackTrace = " + ex.InnerException.StackTrace);

                }
            }
        }
        #endregion  TIMERROUTINES

		#region Telegram Logging

		/// <summary>The (outside) logfilewriter.</summary>
        public IZalmetroTeleLogfileWriter TeleLogWriter
        {
            get{ return _teleLogWriter; }
            set 
            {
                _logger.Info("TeleLogWriter.set: Set new IZalmetroTeleLogfileWriter");
                // The previous writer is disposed before the new one is stored; assigning null
                // just disables logging.
                DisableTeleLog();
                _teleLogWriter = value;
            }
        }

		/// <summary>The (outside) logfilewriter.</summary>
        public IZalmetroTeleLogfileWriter SerialTeleLogWriter
        {
            get{ return _serialTeleLogWriter; }
            set 
            { 
                _logger.Info("SerialTeleLogWriter.set: Set new IZalmetroTeleLogfileWriter for serial logging");
                // The previous serial writer is disposed before replacement.
                DisableSerialTeleLog(); 
                _serialTeleLogWriter = value;
            }
        }

		/// <summary>The communicator.</summary>
        internal ICommunication Communicator
        {
            get { return _protocolFramer; }
            set
            {
                // A null value is ignored and the current communicator kept.
                if (value != null)
                {
                    try
                    {
                        // Only the first non-null communicator is taken; later assignments are
                        // ignored without notice.
                        if (_protocolFramer == null)
                        {
                            if (System.Environment.OSVersion.Platform != PlatformID.WinCE)
                                _timerInterval = 500;

                            _protocolFramer = value;

                            // The framer receives the writers current at this moment.
                            _protocolFramer.TeleLogWriter = _teleLogWriter;
                            _protocolFramer.SerialTeleLogWriter = _serialTeleLogWriter;

                            // Subscribes the receive handler exactly once, since this block runs
                            // only for the first communicator.
                            _protocolFramer.ReceivedData += new ReceivedDataEventHandler(ProtocolFramer_ReceivedTelegram_Event);
                        }
                    }
                    catch (Exception e)
                    {
                        string errorMessage = "ProtocolHandler.Communicator set";

                        _logger.ErrorException("Send(ITelegram) exception: " + e.ToString(), e);
                        RiseErrorProvider_Event(new ErrorProviderEventArgs(e, errorMessage));
                    }
                }
            }
        }

		/// <summary>Disables serial communication.</summary>
        public void DisableSerialTeleLog()
        {
            if (_serialTeleLogWriter != null)
            {
                _serialTeleLogWriter.Dispose();
            }

            _serialTeleLogWriter = null;
        }

		/// <summary>Disables telelog.</summary>
        public void DisableTeleLog()
        {
            if (_teleLogWriter != null)
            {
                _teleLogWriter.Dispose();
            }
            _teleLogWriter = null;
        }

        #endregion

		#region DISPOSE

		/// <summary>Disposes.</summary>
        public void Dispose()
        {
            _logger.Debug("ProtocolHandler.Dispose start");

            if (!_disposed)
            {
                // Set first, so error events raised during shutdown cannot rethrow.
                _disposed = true;

                _worker.Close();

                DisableTeleLog();
                DisableSerialTeleLog();

                if (_timer != null)
                {
                    StopTimer();
                    _timer.Dispose();
                    _timer = null;
                }

                if (_protocolFramer != null)
                {
                    // Disposing the framer is the last step, after the worker, the log writers and
                    // the timer are shut down.
                    _protocolFramer.Dispose();
                    _protocolFramer = null;
                }

                GC.SuppressFinalize(this);
            }

            _logger.Debug("Dispose end");
        }

		/// <summary>
		/// The finalizer runs the same shutdown as Dispose; _disposed keeps it from running twice.
		/// </summary>
		~ProtocolHandler()
		{
			Dispose();
		}
		#endregion
        #region ITelegramSenderRepository Members

        /// <summary>
        /// Returns a snapshot taken under the lock, so callers can iterate without holding the
        /// lock.
        /// </summary>
        internal DeviceBase[] GetDeviceListCopy()
        {
            DeviceBase[] DeviceList = null;

            lock (_deviceList.SyncRoot)
            {
                DeviceList = new DeviceBase[_deviceList.Count];
                _deviceList.CopyTo(DeviceList);
            }

            return DeviceList;
        }

        ITelegramSender ITelegramSenderRepository.GetTelegramSender(int serialNumber)
        {
            // Returns null for an unknown serial, as GetDevice does.
            return GetDevice(serialNumber);
        }

        IEnumerable<ITelegramSender> ITelegramSenderRepository.GetSenderList()
        {
            ITelegramSender[] ret;
            lock (_deviceList.SyncRoot)
            {
                ret = new ITelegramSender[_deviceList.Count];
                // Snapshot copied under the lock; later list changes do not affect the returned
                // array.
                _deviceList.CopyTo(ret);
            }
            return ret;
        }

        #endregion
    }


    /// 
    /// A telegram with which the protocoll is done. This class is obsolet,
    /// please use the ITelegram interface instead!
    /// 
    [Obsolete("This class is obsolete. Use the ReceivedTelegramEventArgs instead.")]
    internal class ReceivedTelegram_EventArgs : ReceivedTelegramEventArgs
    {
        /// <summary>
        /// Exactly one of the two fields is set by a constructor; TelegramType0Data fills the old
        /// one on demand.
        /// </summary>
        TelegramType0                _OLD_AND_OBOSOLETE_telegramType0;
        ITelegramType0                _NEW_telegramType0;

        internal ReceivedTelegram_EventArgs(ITelegramType0 tele) : base(tele)
        {
            _NEW_telegramType0 = tele;
        }
        /// 
        /// This datagram is obsolete, please use the ITelegram interface instead!
        /// 
        public ReceivedTelegram_EventArgs(TelegramType0 telegramData)
        {
            _OLD_AND_OBOSOLETE_telegramType0 = telegramData;
        }

        /// Gets the ITelegram
		public TelegramType0 TelegramType0Data
		{
			get
			{
				// The legacy telegram is built from the interface telegram on first access and
				// then reused.
				if (_OLD_AND_OBOSOLETE_telegramType0 == null && _NEW_telegramType0 != null)
				{
				    _OLD_AND_OBOSOLETE_telegramType0 = new TelegramType0(_NEW_telegramType0.SerialNumber, _NEW_telegramType0.TelegramNumber, _NEW_telegramType0.Type0InstructionAsValue, _NEW_telegramType0.TelegramData);
				}
				return _OLD_AND_OBOSOLETE_telegramType0;
			}
		}

		/// <summary>Gets the type of telegram.</summary>
		public int TelegramType
		{
			// Always 0, since this wrapper only carries type-0 telegrams.
			get { return 0; }
		}

		/// <summary>Gets or sets the telegram.</summary>
		public new ITelegramType0 Telegram
		{
			// The cast assumes the base holds an ITelegramType0; the ITelegramType0 constructor
			// guarantees this.
			get { return (ITelegramType0)base.Telegram; }
			set { base.Telegram = value; }
		}

    }
}
