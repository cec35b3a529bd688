/*
 * Implements the diagnostics echo exchange with the device. Ping frames the caller's bytes as
 * command 0x01 with a one-byte length and queues them through the service base. The device's reply
 * arrives as a command block with ID 0, and its payload is handed to EchoReplyReceived
 * subscribers. Blocks with other IDs, and commands other than 0x01, are ignored.
 */
using System;
using System.Collections.Generic;

using NLog;

using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Hermes.Diagnostics
{
    internal class DiagnosticsService : ServiceBase, IDiagnostics
    {
        #region Static Members
        static private Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.Hermes.Diagnostics");
        #endregion

        #region Constructor
        public DiagnosticsService(IHermesDevice target)
            : base(target, HermesService.DIAGNOSTICS)
        {
            this.ReceivedCommandBlock +=
                new EventHandler<ReceivedCommandBlockEventArgs>(DiagnosticsService_ReceivedCommandBlock);
        }
        #endregion Constructor

        #region Private Methods
        void DiagnosticsService_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            int id = e.Block.ID;
            switch (id)
            {
                case 0x00:
                    this.HandleServiceCommand(e.Block.CommandData);
                    break;
            }
        }

        private void HandleServiceCommand(IList<byte> commandData)
        {
            byte cmd = commandData[0];
            switch (cmd)
            {
                case 0x01:          // echo reply
                    // The reply has the same layout as the ping, with the length at index 1 and
                    // the data from index 2. The view therefore covers commandData[1] bytes
                    // starting at index 2.
                    if (this.EchoReplyReceived != null)
                        this.EchoReplyReceived(this,
                            new EchoReplyReceivedEventArgs(new DataPackageView(commandData, 2, commandData[1])));
                    break;
            }
        }
        #endregion private methods

        #region IDiagnostics Members

        /// <summary>
        /// Sends a ping command (echo) to the device. The device will respond with
        /// an EchoReplyReceived event.
        /// </summary>
        /// <param name="data">The data to be returned in the echo reply.</param>
        public void Ping(IList<byte> data)
        {
            // The count has to fit the single length byte, so 255 bytes is the largest ping.
            // Example: {0xAA, 0xBB} is sent as [0x01, 0x02, 0xAA, 0xBB].
            if (data.Count > byte.MaxValue)
                throw new InvalidOperationException("Ping data exceeds maximum size of " + byte.MaxValue + " bytes");

            var cmdData = new List<byte>(data.Count + 2);
            cmdData.Add(0x01);
            cmdData.Add((byte)data.Count);
            cmdData.AddRange(data);

            AddCommand(cmdData);
        }

        public event EventHandler<EchoReplyReceivedEventArgs> EchoReplyReceived;
        #endregion
    }
}
