using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using GALVONIA.ZalmetroDRV.Utils;

// Device classes
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using System.Diagnostics;
using GALVONIA.ZalmetroDRV.Devices.Hermes;



namespace GALVONIA.ZalmetroDRV.Classic
{
    /// <summary>
    /// This class is newly derived from ICommonClassicDevice to support text/extended encoding.
    /// </summary>
    internal class CommonClassicDevice : ICommonClassicDeviceInternal
    {
        /// <summary>
        /// The cast gives null for anything other than a ClassicDeviceImpl. The next line in the
        /// constructor then throws.
        /// </summary>
        private ClassicDeviceImpl _classicDev = null;
        private volatile bool _stopEventThread = false;
        private object _tag;

        private Thread _eventThread = null;

        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.ZalmetroDRV.Classic.CommonClassicDevice");


        /// <summary>
        /// Auto-reset, so several Set calls before the thread wakes are merged into one pass. Each
        /// pass drains all queued work.
        /// </summary>
        private AutoResetEvent _eventPending = new AutoResetEvent(false);
        /// <summary>
        /// Event is raised from the device's event thread when telegram has been received
        /// </summary>
        public event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;

        /// <summary>
        /// Event is raised from the device's event thread when PowerOn is received.
        /// </summary>
        public event EventHandler<ReceivedTelegramEventArgs> ReceivedPowerOn;


        /// <summary>
        /// Calls queued by BeginInvoke. Guarded by _eventSync together with _receivedBlocks.
        /// </summary>
        private List<HermesDevice.DeviceMethodEntry> _deviceMethods = new List<HermesDevice.DeviceMethodEntry>();
        private object _eventSync = new object();
        private List<RawClassicCommandBlock> _receivedBlocks = new List<RawClassicCommandBlock>();
        private bool _disposed = false;


        private IDefaultEncodingProvider _defaultEncodingProvider;
        private Encoding _usedEncoding;


        
        internal CommonClassicDevice(Devices.IDevice dev, IDefaultEncodingProvider defaultEncodingProvider)
        {
            _defaultEncodingProvider = defaultEncodingProvider;
            _classicDev = dev as ClassicDeviceImpl;
            // Turned off so that commands are only sent by the explicit Transmit at the end of
            // each event-thread pass, or by the manager after PowerOn.
            _classicDev.AutoTransmit = false;

            _eventThread = new System.Threading.Thread(EventThreadStart);
            _eventThread.Name = string.Format("{0}-Classic Device Thread", SerialNumber);
            // The thread starts inside the constructor, so every instance owns a running
            // foreground-created thread until it is disposed.
            _eventThread.Start();

        }





        #region Dispose Pattern

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, 
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual method for dispose operation. Clean up all managed resources here.
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true, the method has been called directly 
        /// or indirectly by a user's code. Managed and unmanaged resources 
        /// can be disposed.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed.
        /// </param>
        public virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this._disposed)
            {
                
                if (disposing)
                {
                    _logger.Debug("Dispose");
                    // The flag is set before the signal, so the woken thread sees it and leaves
                    // the loop. Join waits at most 2 s, so a stuck handler can outlive Dispose.
                    // _disposed is never set, so repeated calls signal again.
                    _stopEventThread = true;
                    _eventPending.Set();
                    _eventThread.Join(2000);
                    
                }
            }
        }

        #endregion






        /// <summary>
        /// Checks whether the calling thread is the device's event thread.
        /// </summary>
        private void VerifyThread()
        {
            // Transmit and Write change the device's command list, which only this thread may
            // touch.
            if (Thread.CurrentThread != _eventThread)
                throw new InvalidOperationException("The method must be called from the devices event thread");
        }



        
        
        /// <summary>
        /// Executes a method on the device's event thread.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            
            // The entry is queued and the thread woken. It runs on the next pass, in the order it
            // was added.
            HermesDevice.DeviceMethodEntry entry = new HermesDevice.DeviceMethodEntry(this, method, args, false);
            lock (_eventSync)
            {
                _deviceMethods.Add(entry);
            }
            
            _eventPending.Set();

            return entry;
        }

        /// <summary>Waits for completion of a method executed with BeginInvoke and retrieves the result, if any.</summary>
        /// <param name="asyncResult">Represents a method executed with <see cref="BeginInvoke" />.</param>
        /// <returns>The object returned from the method.</returns>
        /// <exception cref="T:System.ArgumentException">The <paramref name="asyncResult" /> parameter was not obtained from BeginInvoke of this instance.</exception>
        public object EndInvoke(IAsyncResult asyncResult)
        {
            HermesDevice.DeviceMethodEntry entry = asyncResult as HermesDevice.DeviceMethodEntry;
            if (entry == null)
                throw new ArgumentException("Invalid type", "asyncResult");

            if (entry._caller != this)
                throw new ArgumentException("EndInvoke called on other instance than BeginInvoke", "asyncResult");

            // To enable a EndInvoke while blocking wait-for-telegram within the device thread:
            if (!entry.IsCompleted)
            {
                // On the event thread, waiting would deadlock because this thread runs the queue
                // itself. The pending entries are run inline instead. The entry may still be
                // incomplete afterwards if it was queued behind this call.
                if (Thread.CurrentThread == _eventThread)
                {
                    InvokeAll();
                }
                else
                {
                    WaitHandle wh = entry.AsyncWaitHandle;
                    wh.WaitOne();
                    wh.Close();
                }
            }

            // An exception thrown by the invoked method is raised again to the caller of
            // EndInvoke.
            if (entry._exception != null)
                throw entry._exception;

            return entry._retval;
        }


        private void EventThreadStart()
        {
            _logger.Info("Event thread for {0} started", this);

            while (_stopEventThread == false)
            {
                try
                {
                    // Each wake first runs queued calls, then delivers telegrams, then transmits
                    // once, so output recorded by handlers goes out in one batch per pass.
                    _eventPending.WaitOne();

                    InvokeAll();

                    List<RawClassicCommandBlock> localBlocks = null;
                    lock (_eventSync)
                    {
                        // The list is copied under the lock and the handlers run outside it, so
                        // producers are never blocked by slow handlers.
                        localBlocks = new List<RawClassicCommandBlock>(_receivedBlocks);
                        _receivedBlocks.Clear();
                    }

                    foreach (var b in localBlocks)
                    {
                        switch (b.commandType)
                        {
                            case RawClassicCommandBlock.RawClassicCommandType.ReceivedTel:
                                {
                                    if (b.Data != null)
                                    {
                                        if (ReceivedTelegram != null)
                                        {
                                            _logger.Debug("Receivedtelegram Event Started");
                                            ITelegramType0 tel = b.Data as ITelegramType0;
                                            ReceivedTelegramEventArgs args = new ReceivedTelegramEventArgs(this, tel.Type0InstructionAsValue, tel.Data.RawData);
                                            ReceivedTelegram(this, args);
                                            _logger.Debug("Receivedtelegram Event Finished");
                                        }

                                    }
                                }


                                break;
                            case RawClassicCommandBlock.RawClassicCommandType.PowerOn:
                                {
                                    if (b.Data != null)
                                    {
                                        if (ReceivedPowerOn != null)
                                        {
                                            _logger.Debug("PowerOn Event Started");
                                            ReceivedPowerOn(this, new ReceivedTelegramEventArgs(this, b.Data.Type0InstructionAsValue, b.Data.TelegramData));
                                            _logger.Debug("PowerOn Event Finished");
                                        }
                                    }
                                }

                                break;

                            default:
                                _logger.Debug("Unknown command type");
                                break;

                        }
                    }


                    _logger.Debug("implicit transmit");

                    // delayed calling until eventpending is signaled again
                    _classicDev.Transmit();


                }
                catch (Exception ex)
                {
                    // The error is logged and the loop keeps going, so one failing handler does
                    // not end the thread. The rest of that pass's blocks are lost.
                    _logger.ErrorException(string.Format("Exception in event thread for {0} {1}", this, ex.StackTrace), ex);
                }
            }
            

            _logger.Info("Event thread for {0} ended", this);

        }

        // Note: This method is forbidden to all other interarly executed methods (using BeginInvoke or InterfaceMethodAttribute).
        // This is because the InvokeAll() method is called in a while(true) -loop by one of these methods if the device is
        // waiting for a telegram (this is needed to be able calling EndInvoke). The Methods in turn call InvokeAll() to prevent
        // a deadlock.
        private void InvokeAll()
        {
            List<HermesDevice.DeviceMethodEntry> localEntries;

            lock (_eventSync)
            {
                localEntries = new List<HermesDevice.DeviceMethodEntry>(_deviceMethods);
                _deviceMethods.Clear();
            }

            foreach (HermesDevice.DeviceMethodEntry entry in localEntries)
            {
                entry.Invoke();
            }
        }

        #region ICommonClassicDevice Members

        /// <summary>
        /// Serial number of the device.
        /// </summary>
        public int SerialNumber
        {
            get { return _classicDev.SerialNumber; }
        }

        /// <summary>
        /// Tag is an optional data that can be used by the users of this interface.
        /// </summary>
        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }


        /// <summary>
        /// Gets / sets the encoding that is actually used by Write-Methods.
        /// </summary>
        public Encoding UsedEncoding
        {
            get
            {
                // If no encoding is set specifically for the device, use the one from the repository: 
                return _usedEncoding == null ? _defaultEncodingProvider.DefaultEncoding : _usedEncoding;
            }
            set
            {
                _usedEncoding = value;
            }
        }

        /// <summary>
        /// Transmits the specified instruction
        /// </summary>
        /// <param name="instr"></param>
        public bool Transmit(byte instr)
        {
            _logger.Debug("Transmit");

            this.VerifyThread();

            return _classicDev.Transmit(instr);
        }


        /// <summary>
        /// Transmits all recorded commands.
        /// The return value indicates if a transmittion took place (True) or if the recording was empty (False).
        /// </summary>

        public bool Transmit()
        {
            _logger.Debug("Transmit");

            VerifyThread();

            return _classicDev.Transmit();
        }


        /// <summary>
        /// Writes the specified bytes to device's display.
        /// Normally only the reserved bytes from 128 to 255 can be send. However, if the Raw command 
        /// is used, all bytes - including ASCII commands - can be send.
        /// </summary>
        /// <param name="data"></param>
        public void WriteSequence(params byte[] data)
        {
            _logger.Debug("WriteSequence");
            VerifyThread();
            _classicDev.Commands.SendSequence(data);
        }

        /// <summary>
        /// Write a string to the current cursor position. Scrolling is enabled by this method.
        /// The text encoding is read from the UsedEncoding property of this instance.
        /// </summary>
        /// <param name="format">The format containing the text to be printed.</param>
        /// <param name="args">A parameter list of arguments to print.</param>
        /// <remarks>See String.Format Method for details how format is interpreted.</remarks>
        public void Write(string format, params object[] args)
        {
            _logger.Debug("Write");
            // Formatting happens before the thread check, so format errors surface first.
            string text = String.Format(format, args);
            VerifyThread();

            // The text is only recorded here. It is sent by the next Transmit.
            _classicDev.Commands.CommandList.Add(new GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.PrintText(text, UsedEncoding));

        }

        #endregion

        public void ProcessTelegram(ITelegramType0 tele)
        {
            // A handler accepts telegrams only for its own serial number.
            if (SerialNumber != tele.SerialNumber)
                throw new InvalidOperationException("The devices serial number does not match the one of the telegram!");

            DispatchEvent(tele, RawClassicCommandBlock.RawClassicCommandType.ReceivedTel);
            
        }

        public void ProcessPowerOn(ITelegramType0 tele)
        {

            if (SerialNumber != tele.SerialNumber)
                throw new InvalidOperationException("The devices serial number does not match the one of the telegram!");

            DispatchEvent(tele, RawClassicCommandBlock.RawClassicCommandType.PowerOn);

        }

        private void DispatchEvent(ITelegramType0 tele, RawClassicCommandBlock.RawClassicCommandType cmdType)
        {
            RawClassicCommandBlock block = new RawClassicCommandBlock();

            block.commandType = cmdType;
            block.Data = tele;

            lock (_eventSync)
            {
                // A power-on discards telegrams not yet delivered, since they belong to the
                // device's earlier session.
                if (cmdType == RawClassicCommandBlock.RawClassicCommandType.PowerOn)
                {
                    _receivedBlocks.Clear();
                }
                _receivedBlocks.Add(block);
            }
            // Signal the event thread
            _eventPending.Set();
        }

        public void SendInternal(ZalmetroDRV.Utils.ITelegramType0 telegram)
        {
            _classicDev.SendInternal(telegram);
        }

       
        
    }


}
