/*
 * Adds the sending Client to the packet-received event data, so handlers of the endpoint's
 * ReceivedClientPacket event can tell which remote peer sent each parsed command.
 */
using System.Collections.Generic;
using GALVONIA.Ethernet;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.Ethernet
{
    class ClientPacketReceivedEventArgs : PacketReceivedEventArgs
    {
        private readonly Client _client;

        public Client Client
        {
            get{ return _client; }
        }

        public ClientPacketReceivedEventArgs(Client client, Command command, bool sensitive, IList<byte> data)
            : base(command, sensitive, data)
        {
            _client = client;
        }
    }
}
