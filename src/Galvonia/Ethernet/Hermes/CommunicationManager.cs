/*
 * Bridges a UDP endpoint to the Hermes channel interface, with clients identified by names that
 * are the decimal text of their device id. Incoming HERMES_DATA payloads are split into raw
 * command blocks and posted to the input synchronization context, which later calls OnReceived to
 * raise Received. Outgoing blocks are packetized to the target client's maximum payload size and
 * sent as HERMES_DATA packets. Start and Dispose only forward to the endpoint, and lookups and
 * disconnects go through the endpoint's client list.
 */
using System;
using System.Net;
using System.Collections.Generic;
using NLog;
using GALVONIA.ZalmetroDRV.Utils.Hermes;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.Ethernet.Hermes
{
    internal class CommunicationManager : IHermesCommChannel, IStartable
    {
        UdpEndpoint _udpEndpoint;
        readonly IInputDataSynchronizationContext _inputContext;
        #region IHermesCommChannel Members

        /// <summary>
        /// The endpoint handlers are attached only after the endpoint is created; if creation
        /// fails, the error is logged and rethrown, so no instance exists.
        /// </summary>
        public CommunicationManager(IPEndPoint localEndPoint, string hostName, IInputDataSynchronizationContext inputContext)
        {
            _inputContext = inputContext;
            try
            {
                _udpEndpoint = new UdpEndpoint(localEndPoint, hostName, Protocol.HERMES_TCP);
            }
            catch (Exception e)
            {
                _logger.Error("Could not create updENdpoint: " + e.Message);
                throw e;
            }

            _udpEndpoint.ReceivedClientPacket += new EventHandler<ClientPacketReceivedEventArgs>(_udpEndpoint_ReceivedClientPacket);
            _udpEndpoint.ClientConnected += new EventHandler<ClientConnectedEventArgs>(_udpEndpoint_ClientConnected);
        }

        void _udpEndpoint_ClientConnected(object sender, ClientConnectedEventArgs e)
        {
            // The client name must parse as an int; a non-numeric name makes int.Parse throw a
            // FormatException.
            if (ClientConnected != null)
                ClientConnected(this, new ZalmetroDRV.Utils.Hermes.ClientConnectedEventArgs(int.Parse(e.Client.Name)));
        }

        void _udpEndpoint_ReceivedClientPacket(object sender, ClientPacketReceivedEventArgs e)
        {
            Command command = e.Command;
            // Only HERMES_DATA is handled here; every other command is ignored.
            switch (command)
            {
                case Command.HERMES_DATA:
                    // The sensitive flag comes from the packet header; the payload is all block
                    // data.
                    ProcessHermesData(e.Client.Name, e.Sensitive, e.Data);
                    break;
            }
        }

        public void Start()
        {
            _udpEndpoint.Start();
        }


        void ProcessHermesData(string name, bool sensitive, IList<byte> data)
        {
            int deviceId = int.Parse(name);
            // The whole payload, from offset 0 to Count, is parsed as command blocks.
            IList<ZalmetroDRV.Utils.Hermes.RawCommandBlock> commandBlocks = RawCommandBlock.GetCommandBlocks(data, 0, data.Count, sensitive);
            // Nothing is posted when no one listens to Received or the payload yields no blocks.
            if (Received != null && commandBlocks.Count > 0)
            {
                _inputContext.PostCommandBlocks(this.OnReceived, deviceId, commandBlocks);
            }
        }

        void OnReceived(int serialNumber, IEnumerable<ZalmetroDRV.Utils.Hermes.RawCommandBlock> blocks)
        {
            Received(this, new CommandBlocksReceivedEventArgs(serialNumber, blocks));
        }

        public void Send(int receiverId, IEnumerable<ZalmetroDRV.Utils.Hermes.RawCommandBlock> commandBlocks)
        {
            // Receivers are looked up by the decimal string of their id; for an unknown id the
            // blocks are dropped without error.
            Client client = _udpEndpoint.GetClientByName(receiverId.ToString());
            if (client == null)
                return;


            int maxPayloadSize = client.MaxPayloadSize;            
            BlockPacketizer packetizer = new BlockPacketizer();
            packetizer.Enqueue(commandBlocks);

            // One flag covers the whole send: if any block is sensitive, every packet is marked
            // sensitive. For example, with three blocks of which one is sensitive, all packets go
            // out sensitive.
            bool sensitive = false;
            foreach (var block in commandBlocks)
                if (block.Sensitive)
                {
                    sensitive = true;
                    break;
                }


            // Each pass asks the packetizer for one packet, limited by the client's
            // MaxPayloadSize, until the queue is drained.
            while (!packetizer.IsEmpty)
            {
                List<byte> packet = new List<byte>(256);
                packetizer.GetPacket(packet, maxPayloadSize);
                client.Send(Command.HERMES_DATA, sensitive, packet);
            }
        }

        public event EventHandler<ZalmetroDRV.Utils.Hermes.CommandBlocksReceivedEventArgs> Received;

        #endregion

        #region IHermesComm Members

        /// <summary>
        /// Returns null when no client has this id.
        /// </summary>
        System.Net.IPAddress IHermesComm.GetIPAddress(int receiverId)
        {
            Client client = _udpEndpoint.GetClientByName(receiverId.ToString());
            if (client == null)
                return null;
            else
                return client.RemoteEndPoint.Address;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _udpEndpoint.Close();
        }

        #endregion

        #region IHermesCommChannel Members

        /// <summary>
        /// An unknown serial number is ignored rather than treated as an error.
        /// </summary>
        public void DisconnectClient(int serialNumber)
        {
            Client client = _udpEndpoint.GetClientByName(serialNumber.ToString());
            if(client == null)
                return;
            _udpEndpoint.CloseClient(client);
        }

        #endregion

        static Logger _logger = LogManager.GetLogger("GALVONIA.Ethernet.Hermes.CommunicationManager");

        #region IHermesCommChannel Members


        public event EventHandler<ZalmetroDRV.Utils.Hermes.ClientConnectedEventArgs> ClientConnected;

        #endregion

    }
}
