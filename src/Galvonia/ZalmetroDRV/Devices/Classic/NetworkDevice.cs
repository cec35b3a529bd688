using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;
using System.Threading;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    /// <summary>
    /// Implementiert die Gemeinsamkeiten der Routing fähigen Geräte OMT und OMR
    /// </summary>
    internal class NetworkDevice : ClassicDeviceImpl, IRoutingDevice
    {
        /// <summary>
        /// Synchronous timeout of ReworkRequest in milliseconds
        /// </summary>
        internal const int NETWORK_INSPECTION_TIMEOUT = 5000;


        private ITimer _timerTimeout;

        protected bool _hostLoginReceived = false;

        /// <summary>
        /// Initialisiert die neue Instanz der Klasse NetworkDevice
        /// </summary>
        /// <param name="devType">Gerätetyp</param>
        protected NetworkDevice(GALVONIADeviceType devType, int serialNumber,IOMCommOut output,IOMCommIn input)
            :this(devType, serialNumber, output, input, new ThreadingTimer()) 
        { }

        
        /// <summary>
        /// Verfeinert den Auslöser für Telegrammempfang und schließt im Falle von ROUTER CMD INSTR mit Empfang der Antwort den aktuellen Befehl ab
        /// </summary>
        /// <param name="telegram"></param>
        protected sealed override void OnReceivedTelegram(ITelegram telegram)
        {
            // Assumes every telegram for a network device is type 0; any other type throws an
            // invalid cast.
            ITelegramType0 tele = (ITelegramType0)telegram;
            // Must run first: it completes the pending router command and clears it before the
            // queue is advanced below.
            bool handled = HandleXmtInstruction(tele);

            // besonderer Fall
            if (!handled)
            {
                if (tele.Instruction == Type0_Instruction.HOST_LOGIN_INSTR)
                    _hostLoginReceived = true;
            }

            // Ermöglicht spezielle Handler, z.B. die für Einzelanfragen
            handled |= OnReceivedTelegramInternal(telegram);

            // default handler
            if (!handled)
                base.OnReceivedTelegram(telegram);

            // Der aktuelle Befehl ist abgeschlossen und die Warteschlange wird angestosen
            if(tele.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
                DequeueInstr();
        }

        /// <summary>
        /// Überschreibbare Funktion zur Ereignisbehandlung für empfangene Telegramme
        /// </summary>
        /// <param name="telegram">Telegramm</param>
        /// <returns>true = handled</returns>
        protected virtual bool OnReceivedTelegramInternal(ITelegram telegram)
        {
            return false;
        }

        /// <summary>
        /// Auswerten der Sub Instruktion (0x68) XMT ROUTER INSTR eines Routers, welches folgendermaßen aufgebaut ist:
        /// Sub Instr.0: OMB_SNR                
        /// Sub Instr.1: OMB_SNR
        /// Usw.        
        /// oder:
        /// Sub Instr.0: RF kanal
        /// </summary>       
        private bool HandleXmtInstruction(ITelegramType0 tele)
        {
            byte[] data = tele.TelegramData; // Commanddata in einen ByteStrom mit Subinstructions wandeln
            if (tele.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
            {
                // Replies arriving with no pending router command are not consumed here and fall
                // through to the other handlers.
                if (_currentRouterInstruction != null &&
                    _currentRouterInstruction.Value.RouterCmd != null)
                {
                    RouterCmdInstrQueueItem currentCmd = _currentRouterInstruction.Value.RouterCmd.Value;
                    TelegramType0.RouterSubCommand routerSubCmd = currentCmd.RouterSubCommand;
                    //Antworttelegramm wurde erwartet, wird jetzt eingelesen und die Callbackfunktion aufgerufen.
                    Delegate cb = currentCmd.Callback;
                    bool handled = true;

                    switch (currentCmd.RouterSubCommand)
                    {
                        case GALVONIA.ZalmetroDRV.ProtocolLayer.TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR:
                            handled = HandleOMBSNRAnswer(data, cb);
                            break;
                        case TelegramType0.RouterSubCommand.GET_CHANNEL_NR:
                            handled = HandleChannelNumberAnswer(data, cb);
                            break;
                        case TelegramType0.RouterSubCommand.GET_SOFTWARE_VERSION:
                            handled = HandleFirmwareVersionAnswer(data, cb);
                            break;
                        case TelegramType0.RouterSubCommand.SYSTEM_RESET:
                            //in jedem Fall cmd reseten
                            break;
                    }

                    //Antwort wurde abgelegt, also ist das Device frei für den nächsten Befehl
                    // lock for thread-safety
                    lock (((System.Collections.ICollection)_routerCmdInstrQueue).SyncRoot)
                    {
                        // Cleared even when the answer was malformed or unhandled, so a bad reply
                        // never blocks the queue.
                        _currentRouterInstruction = null;
                    }

                    return handled;
                }
            }
            return false;
        }

        /// <summary>
        /// holt die Firmwareversion des Geräts
        /// </summary>
        /// <param name="callback"></param>
        public void GetVersion(GetVersionCallback callback)
        {
            EnqueueRouterCmdInstr(TelegramType0.RouterSubCommand.GET_SOFTWARE_VERSION, callback, true);
        }

        private bool HandleFirmwareVersionAnswer(byte[] xmtRouterInstructionData, Delegate callback)
        {
            bool handled = false;
            if (xmtRouterInstructionData != null && xmtRouterInstructionData.Length == 2)
            {
                // Reply is minor byte first: data 5,2 gives version 2.5.
                Version version = new Version(xmtRouterInstructionData[1], xmtRouterInstructionData[0]);
                SetVersion(version);

                GetVersionCallback cb = callback as GetVersionCallback;
                if (cb != null)
                {
                    cb(this, version);
                }
                // Without a callback the version is still stored but the reply counts as unhandled
                // and reaches the default handler.
                handled = (cb != null);
            }

            return handled;
        }

        /// <summary>
        /// schlägt die Preload Tabelle im Gerät nach, um zu erfahren, auf welchem Kanal sich der Router (OMR)/das OMT befindet
        /// </summary>
        /// <param name="callback">CallBack</param>
        public virtual void GetChannelNumber(GetChannelNumberCallback callback)
        {
            EnqueueRouterCmdInstr(GALVONIA.ZalmetroDRV.ProtocolLayer.TelegramType0.RouterSubCommand.GET_CHANNEL_NR, callback, true);
        }

        /// <summary>
        /// ermittelt OMB Snr von sich selbst
        /// </summary>
        /// <returns>Bestätigung, Befehl ist in den Subbefehlsqueue eingereiht</returns>
        public bool RequestOMBSNR(GetSerialNumberCallback callback)
        {
            return RequestOMBSNR(callback, true);
        }

        protected bool RequestOMBSNR(GetSerialNumberCallback callback, bool timeout)
        {
            // Die Netzwerk-Prozedur kann zu diesem Zeitpunkt echte Preload Tabelle + OM-Repository für diesen Router abgleichen                    
            if (_hostLoginReceived)
            {
                EnqueueRouterCmdInstr(GALVONIA.ZalmetroDRV.ProtocolLayer.TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR, callback, timeout, true);
                return true;
            }
            return false;
        }

        private bool HandleOMBSNRAnswer(
            byte[] xmtRouterInstructionData,            
            Delegate callback)
        {
            bool handled = false;
            // Needs a non-empty, even length because serial numbers come as 16-bit little-endian
            // pairs.
            if (xmtRouterInstructionData.Length > 0 && xmtRouterInstructionData.Length % 2 == 0)
            {
                //erhaltene Seriennummern sammeln
                IList<int> onlineSerialNumbers = new List<int>();

                // Little-endian: bytes 0x34,0x12 give serial 0x1234. The first entry must be this
                // router's own serial, otherwise the reply is ignored and the timeout keeps
                // running.
                int snr = xmtRouterInstructionData[0] + (xmtRouterInstructionData[1] << 8);
                if (snr == this.SerialNumber)
                {
                    // close timeout
                    _timerTimeout.Stop();

                    onlineSerialNumbers.Add(snr);
                    for (int i = 2; i < xmtRouterInstructionData.Length; i += 2)
                    {
                        snr = xmtRouterInstructionData[i] + (xmtRouterInstructionData[i + 1] << 8);
                        onlineSerialNumbers.Add(snr);
                    }

                    //Repository-Ergebnissen synchronisieren
                    UpdateDeviceRepository(onlineSerialNumbers);
                    GetSerialNumberCallback sncb = callback as GetSerialNumberCallback;
                    if (sncb != null) sncb();
                    handled = (sncb != null);
                }
            }
            return handled;
        }

        #region Queued Command & timeout

        /// <summary>
        /// One queued router sub-command, its typed callback and whether a timeout applies.
        /// </summary>
        private struct RouterCmdInstrQueueItem
        {
            public GALVONIA.ZalmetroDRV.ProtocolLayer.TelegramType0.RouterSubCommand RouterSubCommand;
            public Delegate Callback;
            public bool Timeout;

            public RouterCmdInstrQueueItem(GALVONIA.ZalmetroDRV.ProtocolLayer.TelegramType0.RouterSubCommand routerSubInstruction, Delegate callback, bool timeout)
            {
                RouterSubCommand = routerSubInstruction;
                Callback = callback;
                Timeout = timeout;
            }
        }

        /// <summary>
        /// Holds either a router sub-command or a ready telegram; only router commands can wait for
        /// a response.
        /// </summary>
        private struct CmdInstructionQueueItem
        {
            private RouterCmdInstrQueueItem? routerCmd;
            private ITelegramType0 telegram;
            private bool waitForResponse;

            public CmdInstructionQueueItem(RouterCmdInstrQueueItem routerCmd, bool waitForResponse)
            {
                this.telegram = null;
                this.routerCmd = routerCmd;
                this.waitForResponse = waitForResponse;
            }

            public CmdInstructionQueueItem(ITelegramType0 telegram)
            {
                this.routerCmd = null;
                this.telegram = telegram;
                this.waitForResponse = false;
            }

            public RouterCmdInstrQueueItem? RouterCmd
            {
                get { return routerCmd; }
            }

            public ITelegramType0 Telegram
            {
                get { return telegram; }
            }

            public bool WaitForResponse
            {
                get { return waitForResponse; }
            }
        }

        Queue<CmdInstructionQueueItem> _routerCmdInstrQueue = new Queue<CmdInstructionQueueItem>();

        /// <summary>
        /// The instruction awaiting a reply; while set, nothing else is dequeued. Guarded by the
        /// queue's SyncRoot.
        /// </summary>
        private CmdInstructionQueueItem? _currentRouterInstruction = null;
        private IEditableDeviceRepository _devRepo = null;

        private void EnqueueRouterCmdInstr(TelegramType0.RouterSubCommand routerSubInstruction, Delegate callback, bool waitForResponse)
        {
            EnqueueRouterCmdInstr(routerSubInstruction, callback, false, waitForResponse);
        }

        private void EnqueueInstr(CmdInstructionQueueItem instruction)
        {
            // lock for thread-safety
            lock (((System.Collections.ICollection)_routerCmdInstrQueue).SyncRoot)
            {
                _routerCmdInstrQueue.Enqueue(instruction);
                // Sends immediately if no instruction is pending; otherwise it waits for the
                // current reply.
                DequeueInstr();
            }
        }

        private void EnqueueRouterCmdInstr(TelegramType0.RouterSubCommand routerSubInstruction, Delegate callback, bool timeout, bool waitForResponse)
        {
            EnqueueInstr(new CmdInstructionQueueItem(new RouterCmdInstrQueueItem(routerSubInstruction, callback, timeout), waitForResponse));
        }

        private void DequeueInstr()
        {
            // lock for thread-safety
            lock (((System.Collections.ICollection)_routerCmdInstrQueue).SyncRoot)
            {
                // It is possible that the queue contains telegrams, which do not require a response, for example multiple SYSTEM_RESETs.
                // These must be send in loop to queue via SendRouterCmdInstr.
                bool again;
                // Items that expect no reply do not occupy the slot, so the loop keeps sending
                // until one that waits or an empty queue.
                do
                {
                    again = false;
                    // Wenn der aktuelle Befehl (Router Instr.) abgeschlossen ist, den nächsten senden 
                    if (_currentRouterInstruction == null && _routerCmdInstrQueue.Count > 0)
                    {
                        CmdInstructionQueueItem cii = _routerCmdInstrQueue.Dequeue();
                        if (cii.WaitForResponse)
                            _currentRouterInstruction = cii;
                        else
                            again = true;

                        if (cii.RouterCmd != null)
                        {
                            SendRouterCmdInstr(cii.RouterCmd.Value.RouterSubCommand);
                            // start timeout if wanted
                            if (cii.RouterCmd.Value.Timeout)
                            {
                                // A reply arriving first stops the timer only in the base station
                                // handler; other commands leave it running.
                                _timerTimeout.Start(NETWORK_INSPECTION_TIMEOUT, -1);
                            }
                        }
                        else if (cii.Telegram != null)
                        {
                            base.Send(cii.Telegram);
                        }
                    }
                } while (again);
            }
        }

        protected void SendRouterCmdInstr(TelegramType0.RouterSubCommand routerSubInstruction)
        {
            byte[] data = new byte[] { (byte)routerSubInstruction };
            SendRouterCmdInstr(data);
        }

        private void SendRouterCmdInstr(byte[] data)
        {
            ITelegramType0 telegram = ProtocolFactory.CreateTelegramType0(SerialNumber, Type0_Instruction.ROUTER_CMD_INSTR);
            telegram.Data.Add(ProtocolFactory.CreateCommand(data));
            base.Send(telegram);
        }

        protected override void Send(ITelegramType0 type0Tele)
        {
            switch (type0Tele.Instruction)
            {
                case Type0_Instruction.ROUTER_CMD_INSTR:
                    // Reading byte 0 requires at least one data byte in a router command telegram.
                    switch ((TelegramType0.RouterSubCommand)type0Tele.TelegramData[0])
                    {
                        case TelegramType0.RouterSubCommand.SYSTEM_RESET:
                            // Direct router commands are rerouted into the queued paths so they
                            // obey the one-pending-reply rule.
                            Reset();
                            break;
                        case TelegramType0.RouterSubCommand.GET_SOFTWARE_VERSION:
                            // already filled in power-on telegram (hopefully)
                            GetVersion(null);
                            break;
                        case TelegramType0.RouterSubCommand.GET_CHANNEL_NR:
                            // already filled in power-on telegram (hopefully)
                            GetChannelNumber(null);
                            break;
                        case TelegramType0.RouterSubCommand.SET_CHANNEL_NR:
                            EnqueueInstr(new CmdInstructionQueueItem(type0Tele));
                            break;
                        case TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR:
                            // overwrite timeout (the KeepAlive can click in some times before)
                            // already filled in power-on telegram (hopefully)
                            RequestOMBSNR((GetSerialNumberCallback)null);
                            break;
                        default:
                            EnqueueInstr(new CmdInstructionQueueItem(type0Tele));
                            break;
                    }
                    break;
                default:
                    EnqueueInstr(new CmdInstructionQueueItem(type0Tele));
                    break;
            }
        }
        #endregion

        #region Reset

        /// <summary>
        /// sendet Befehl zur Initialisierung an das Gerät
        /// </summary>
        public void Reset()
        {
            // Eventuell anstehende Kommandos für einen Neustart löschen, da der Gerätezustand eh nicht mehr eindeutig ist
            // lock for thread-safety
            lock (((System.Collections.ICollection)_routerCmdInstrQueue).SyncRoot)
            {
                // Pending commands and the waiting slot are dropped because the device state is
                // unknown after a reset.
                _routerCmdInstrQueue.Clear();
                _currentRouterInstruction = null;
            }

            // Queued without waiting for a response, so the next instruction follows immediately.
            EnqueueRouterCmdInstr(TelegramType0.RouterSubCommand.SYSTEM_RESET, null, false);
        }

        #endregion

        #region HandelChannelNumberAnswer

        private bool HandleChannelNumberAnswer(byte[] xmtRouterInstructionData, Delegate callback)
        {
            // Exactly one data byte is the channel number; any other length is left unhandled.
            if (xmtRouterInstructionData != null &&
                xmtRouterInstructionData.Length == 1)
            {
                int channelNumber = (int)xmtRouterInstructionData[0];
                GetChannelNumberCallback cb = callback as GetChannelNumberCallback;
                if (cb != null)
                {
                    cb(this, channelNumber);
                }
                return (cb != null);
            }
            return false;
        }
        #endregion

        #region UpdateDeviceRepository

        /// <summary>
        /// Update this Device and the repository
        /// Synchronisation of this router device with the actually commissioned devices.
        /// </summary>
        /// <param name="foundSerialNumbers">Detected serial numbers</param>
        private void UpdateDeviceRepository(IList<int> foundSerialNumbers)
        {
            // Inexistente Router aus der Geräteliste entfernen
            List<int> toRemove = new List<int>();
            // Only network device serials are pruned; other devices in the repository are kept
            // even if not reported.
            foreach (IDevice d in this.DevRepo)
            {
                if (DeviceFactory.IsOMNetworkDevice(d.SerialNumber))
                    if (!foundSerialNumbers.Contains(d.SerialNumber))
                        toRemove.Add(d.SerialNumber);
            }
            toRemove.ForEach(DevRepo.RemoveDevice);

            // Neu gefundene MBs/OMTs/Router in die Geräteliste aufnehmen
            foreach (int snr in foundSerialNumbers)
            {
                // Existing entries are kept as they are; only unknown serials are created.
                if (DevRepo[snr] == null) // Nur neue hinzufügen
                {
                    GALVONIADeviceType type = DeviceFactory.GetNetworkDeviceType(snr);

                    // Hier kann der Typ von OMB auf OMB_SLAVE bzw. OMT auf OMT_BASE umgesetzt werden
                    if (type == GALVONIADeviceType.OMB) type = GALVONIADeviceType.OMB_SLAVE;
                    if (type == GALVONIADeviceType.ROUTER_OMT) type = GALVONIADeviceType.OMT_BASE;

                    IDevice newDevice = DevRepo.DeviceFactory.CreateDevice(type, snr, _output, _input);
                    DevRepo.AddNewDevice(newDevice);
                }
            }
        }

        private void _timerTimeout_Elapsed(object sender, EventArgs e)
        {
            // A timeout with nothing pending, or only a plain telegram pending, is ignored.
            if (_currentRouterInstruction == null) return;
            if (_currentRouterInstruction.Value.RouterCmd == null) return;

            RouterCmdInstrQueueItem rcii = _currentRouterInstruction.GetValueOrDefault().RouterCmd.GetValueOrDefault();
            if (rcii.RouterSubCommand == TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR)
            {
                // lock for thread-safety
                lock (((System.Collections.ICollection)_routerCmdInstrQueue).SyncRoot)
                {
                    if (_currentRouterInstruction == null) return;
                    _currentRouterInstruction = null;
                }
                // No reply in time counts as an empty list, which removes all network devices from
                // the repository, then the callback runs.
                UpdateDeviceRepository(new int[] { });
                GetSerialNumberCallback sncb = rcii.Callback as GetSerialNumberCallback;
                //Callback aufrufen
                if (sncb != null) sncb();
                DequeueInstr();
            }
        } 
        #endregion
        
        #region IDisposible Member

        public override void Dispose()
        {
            // Runs without the queue lock and leaves the timer subscription in place.
            _hostLoginReceived = false;
            _currentRouterInstruction = null;
            _routerCmdInstrQueue.Clear();
            base.Dispose();
        }

        #endregion

        internal IEditableDeviceRepository DevRepo
        {
            get { return _devRepo; }
            set { _devRepo = value; }
        }

        protected NetworkDevice(GALVONIADeviceType devType, int serialNumber,
                        IOMCommOut output, IOMCommIn input, ITimer timerTimeout)
            : base(devType, serialNumber, output, input, null)
        {
            _timerTimeout = timerTimeout;
            // The timer is supplied by the caller, which allows a substitute timer implementation.
            _timerTimeout.Elapsed += new EventHandler(_timerTimeout_Elapsed);
        }

        protected override Type0_Instruction GetDefaultInstruction()
        {
            // Parameterless Transmit on a network device sends a router command instruction.
            return Type0_Instruction.ROUTER_CMD_INSTR;
        }
    }
}
