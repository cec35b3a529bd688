using System.Collections;
using GALVONIA.ZalmetroDRV.ProtocolLayer.Compression;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Device
{
    /// <summary>
    /// The link to one serial number: stop and wait. Telegrams to the device queue up and only the
    /// first one is on the way; it is repeated on the timer until an ACK for its number comes, or
    /// a NAK tells to drop it. Received telegrams go on to the protocol handler once; a repeated
    /// telegram number is dropped.
    /// </summary>
    internal abstract class DeviceBase : ITelegramSender
    {
        static NLog.Logger _logger = NLog.LogManager.GetLogger(typeof(DeviceBase).ToString());

        internal enum NakAction
        {
            DROP,
            REPEAT
        }

        private int _serialNumberValue;
        protected ICommunication _protocolFramer;
        protected ProtocolHandler _protocolHandler;
        protected byte _telegramNumber;
        /// <summary>
        /// Timer ticks (500 ms) until a repeat.
        /// </summary>
        protected int _timeBaseMultiplier = 1;
        protected ArrayList _sendBuffer = ArrayList.Synchronized(new ArrayList());
        protected int _lastReceivedTelegramNumber = -1;
        private int _ticks;

        protected DeviceBase(int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler)
        {
            _serialNumberValue = serialNr;
            _protocolFramer = protocolFramer;
            _protocolHandler = protocolHandler;
        }

        protected virtual int _serialNumber
        {
            get { return _serialNumberValue; }
            set { _serialNumberValue = value; }
        }

        public int SerialNumber
        {
            get { return _serialNumber; }
        }

        public virtual void ReceivedTelegramType0(ITelegramType0 tele)
        {
            LogTele(tele);
            // ACK and NAK go up too (the firmware upgrades send their next block on each ACK); they carry the
            // number of the host's telegram, so they are not checked against the device's own numbers.
            bool ackOrNak = tele.Instruction == Type0_Instruction.ACK_INSTR || tele.Instruction == Type0_Instruction.NAK_INSTR;
            if (!ackOrNak && tele.TelegramNumber == _lastReceivedTelegramNumber)
            {
                _logger.Debug("snr={0}: telegram number {1} repeated, dropped", tele.SerialNumber, tele.TelegramNumber);
                return;
            }
            if (!ackOrNak) _lastReceivedTelegramNumber = tele.TelegramNumber;
            _protocolHandler.RiseReceivedTelegram_Event(new ReceivedTelegram_EventArgs(tele));
        }

        protected virtual void LogTele(ITelegramType0 tele)
        {
            _logger.Debug("received snr={0} instr={1} telNr={2}", tele.SerialNumber, tele.Instruction, tele.TelegramNumber);
        }

        /// <summary>
        /// The telegram on the way, or null.
        /// </summary>
        protected ICompressibleTelegram GetLastTelegram()
        {
            lock (_sendBuffer.SyncRoot)
            {
                return _sendBuffer.Count > 0 ? (ICompressibleTelegram)_sendBuffer[0] : null;
            }
        }

        protected void ResetSend()
        {
            _sendBuffer.Clear();
            _ticks = 0;
        }

        protected void ResetStatistics()
        {
            _lastReceivedTelegramNumber = -1;
        }

        protected virtual NakAction GetActionForNak(NakReason reason)
        {
            return NakAction.REPEAT;
        }

        protected virtual void SendOverride(ICompressibleTelegram tele)
        {
            ((ProtocolFramer20)_protocolFramer).SendTelegram(tele, 0);
        }

        /// <summary>
        /// Sends the telegram on the way again.
        /// </summary>
        protected virtual void HandleRepeateTimeout()
        {
            ICompressibleTelegram tele = GetLastTelegram();
            if (tele != null)
                SendOverride(tele);
        }

        public void Send(ITelegram tele)
        {
            CompressibleTelegram telegram = new CompressibleTelegram((ITelegramType0)tele);
            telegram.TelegramNumber = _telegramNumber = (byte)(_telegramNumber + 1);
            bool idle;
            lock (_sendBuffer.SyncRoot)
            {
                idle = _sendBuffer.Count == 0;
                _sendBuffer.Add(telegram);
            }
            if (idle)
                SendNext();
        }

        private void SendNext()
        {
            _ticks = 0;
            ICompressibleTelegram tele = GetLastTelegram();
            if (tele != null)
                SendOverride(tele);
        }

        private void DropFirst()
        {
            lock (_sendBuffer.SyncRoot)
            {
                if (_sendBuffer.Count > 0)
                    _sendBuffer.RemoveAt(0);
            }
            SendNext();
        }

        public void ReceivedAck(int telegramNumber)
        {
            ICompressibleTelegram tele = GetLastTelegram();
            if (tele != null && tele.TelegramNumber == telegramNumber)
                DropFirst();
        }

        public void ReceivedNak(int telegramNumber, NakReason reason)
        {
            ICompressibleTelegram tele = GetLastTelegram();
            if (tele == null || tele.TelegramNumber != telegramNumber)
                return;
            if (GetActionForNak(reason) == NakAction.DROP)
                DropFirst();
            else
                SendNext();
        }

        public void TimerFired()
        {
            if (++_ticks < _timeBaseMultiplier)
                return;
            _ticks = 0;
            HandleRepeateTimeout();
        }
    }

    /// <summary>
    /// A classic handheld.
    /// </summary>
    internal class HandHeldDevice : DeviceBase
    {
        public HandHeldDevice(int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler)
            : base(serialNr, protocolFramer, protocolHandler)
        {
        }
    }
}
