/*
 * Event data carrying the Client that a connection event refers to, readable only inside the
 * assembly.
 */
using System;

namespace GALVONIA.Ethernet
{
    class ClientConnectedEventArgs : EventArgs
    {
        private readonly Client _client;

        internal Client Client
        {
            get {return _client;}
        }
        public ClientConnectedEventArgs(Client client)
        {
            _client = client;
        }
    }
}
