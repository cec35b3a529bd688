/*
 * Receives the communication log of a Hermes device and republishes it as strings. The constructor
 * hooks ReceivedCommandBlock, and Dispose unhooks it. Only blocks with ID 0 are handled, as
 * service commands. COMMUNICATION_LOG text arrives in packets that are gathered in a byte buffer
 * shared between calls. When the packet flagged LAST arrives, the buffer is decoded as UTF-8 and
 * passed to LogDataFromHermesLoggingReceived handlers.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Hermes.Logging
{

    internal class LoggingService : ServiceBase, ILogging
    {

        /// <summary>
        /// Keeps its contents across received blocks until a packet flagged FIRST clears it.
        /// </summary>
        List<Byte> _buffer = new List<byte>();

        #region Construction

        public LoggingService(IHermesDevice target)
            : base(target, HermesService.LOGGING)
        {
            this.ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(LoggingService_ReceivedCommandBlock);
        }

        #endregion

        #region Events

        void LoggingService_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            switch (e.Block.ID)
            {
                case 0:
                    this.HandleServiceCommand(e.Block);
                    break;
            }
        }

        #endregion

        #region Methoden

        private void HandleServiceCommand(ICommandBlock data)
        {
            DataPackageView commandData = data.CommandData;

            switch ((HermesToHostServiceCommand)commandData[0])
            {
                case HermesToHostServiceCommand.COMMUNICATION_LOG:
                    // Without a subscriber, the packet is ignored entirely, including its FIRST
                    // flag, so the buffer is not reset.
                    if (!( null == this._logDataFromHermesLoggingReceivedEventHandler)) 
                   {
                       // Same layout as the textbox event: byte 1 holds the flags, byte 2 the
                       // payload length, and the payload starts at index 3.
                       TextPackage TextPackage = (TextPackage)commandData[1];
                       if ((TextPackage & TextPackage.FIRST) != 0)
                            this._buffer.Clear();

                       this._buffer.AddRange(commandData.GetSubView(3, commandData[2]));

                       if ((TextPackage & TextPackage.LAST) != 0)
                        {
                            System.Text.UTF8Encoding ut8Convert = new System.Text.UTF8Encoding();
                            // Handlers run synchronously on the receiving call. The buffer keeps
                            // its bytes until the next FIRST packet.
                            this._logDataFromHermesLoggingReceivedEventHandler(this, new LogDataFromHermesLoggingReceivedEventArgs(ut8Convert.GetString(_buffer.ToArray(), 0, _buffer.Count)));
                        }
                    }
                    break;
            }

        }

        private enum TextPackage : byte
        {
            FIRST = 0x01,
            LAST = 0x02,
        }

        public override void Dispose()
        {
            base.Dispose();

            // Unhooks the handler attached in the constructor so that a disposed service stops
            // reacting to received blocks.
            ReceivedCommandBlock -= LoggingService_ReceivedCommandBlock;
        }

        #endregion

        #region properties

        /// <summary>
        /// Explicit event accessors keep the handlers in this field, which lets
        /// HandleServiceCommand test it for null and invoke it directly.
        /// </summary>
        private EventHandler<LogDataFromHermesLoggingReceivedEventArgs> _logDataFromHermesLoggingReceivedEventHandler;
        
        public event EventHandler<LogDataFromHermesLoggingReceivedEventArgs> LogDataFromHermesLoggingReceived
        {
            add { this._logDataFromHermesLoggingReceivedEventHandler += value; }
            remove { this._logDataFromHermesLoggingReceivedEventHandler -= value; }
        }
        
        #endregion

    }
}
