/*
 * Listens on one bound UDP socket and routes each datagram to a Client object per sender address,
 * creating that Client the first time the address is seen. Each receive callback parses the
 * datagram's ASCII line header, hands the header and raw buffer to the Client, then starts the
 * next asynchronous receive into the same 4096-byte buffer. Clients report parsed commands through
 * client_Received, which re-raises them with the sender attached, and they call back into
 * RegisterName, Reconnect and OnClientConnected. One lock guards two maps, one by address and one
 * by registered name, and Close empties both before closing each Client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using NLog;

namespace GALVONIA.Ethernet
{
    class UdpEndpoint
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.Ethernet.UdpEndpoint");

        private Socket _socket;
        /// <summary>
        /// The next receive is started only after receiver.ReceivedPacket returns, because the next
        /// datagram is written into this same array.
        /// </summary>
        private byte[] _receiveBuffer = new byte[4096];
        private readonly string _hostName;
        /// <summary>
        /// Holds every known peer; _nameToClient holds only peers that have called RegisterName.
        /// Every read or change of either map happens under _clientSync.
        /// </summary>
        private Dictionary<IPEndPoint, Client> _addressToClient = new Dictionary<IPEndPoint,Client>();
        private Dictionary<string, Client> _nameToClient = new Dictionary<string,Client>();
        private object _clientSync = new object();
        private Protocol _allowedProtocols;
        /// <summary>
        /// Volatile so the receive callback thread sees the write made by Close and stops re-arming
        /// after a socket error.
        /// </summary>
        private volatile bool _closed = false;

        public event EventHandler<ClientPacketReceivedEventArgs> ReceivedClientPacket;
        public event EventHandler<ClientConnectedEventArgs> ClientConnected;

        public UdpEndpoint(IPEndPoint localEndPoint, string hostName, Protocol allowedProtocols)
        {
            _allowedProtocols = allowedProtocols;
            _hostName = hostName;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                // Binding happens in the constructor, so an address already in use is logged and
                // rethrown here, before Start can run.
                _socket.Bind(localEndPoint);
            }
            catch (Exception ex)
            {
                _logger.Error("Could not bind " + localEndPoint + " to socket: " + ex.Message);
                throw ex;
            }
        }

        public void Start()
        {
            _logger.Info("Starting UDP Endpoint; Listening at {0}", _socket.LocalEndPoint);
            // The ref parameter needs an initial endpoint; EndReceiveFrom later replaces it with
            // the sender's address.
            EndPoint e2 = new IPEndPoint(IPAddress.Any, 0);
            _socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None,
                ref e2, new AsyncCallback(ReceivedPacket), null);
        }

        /// <summary>
        /// Completion callback for each receive. On the normal path, on a malformed header and on a
        /// SocketException while the endpoint is open, it starts the next receive before returning;
        /// an ObjectDisposedException, as after Close, ends the loop silently.
        /// </summary>
        private void ReceivedPacket(IAsyncResult result)
        {
            EndPoint e2;
            try
            {
                e2 = new IPEndPoint(IPAddress.Any, 0);

                int bytesReceived = _socket.EndReceiveFrom(result, ref e2);
                _logger.Info("Received {0} bytes", bytesReceived);
               
                ProtocolHeader header;
                try
                {
                    // A header with no terminating empty line, or with a repeated option name,
                    // throws here; the datagram is dropped and receiving continues.
                    header = new ProtocolHeader(_receiveBuffer, bytesReceived);
                }
                catch (Exception ex)
                {
                    _logger.Warn("Dropping malformed packet from {0}: {1}", e2, ex.Message);
                    _socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None,
                    ref e2, new AsyncCallback(ReceivedPacket), null);
                    return;
                }
                IPEndPoint ePoint = (IPEndPoint)e2;
                Client receiver;
                // Lookup and insert share one lock so the check-then-add cannot interleave with
                // Reconnect, RemoveClient or Close on other threads.
                lock (_clientSync)
                {
                    _addressToClient.TryGetValue(ePoint, out receiver);
                    if (receiver == null)
                    {
                        receiver = new Client(this, ePoint, _allowedProtocols);
                        // Every Client created here forwards its packets through client_Received,
                        // which attaches the Client as the event sender.
                        receiver.Received += new EventHandler<PacketReceivedEventArgs>(client_Received);
                        _addressToClient.Add(ePoint, receiver);
                    }
                }
                receiver.ReceivedPacket(header, _receiveBuffer, bytesReceived);
                //start ASAP..
                _socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None,
                ref e2, new AsyncCallback(ReceivedPacket), null);
            }
            catch (SocketException)
            {
                // Once Close has set _closed the error is expected and the loop ends; otherwise
                // the receive is started again with a fresh sender endpoint.
                if (!_closed)
                {
                    e2 = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        _socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None,
                               ref e2, new AsyncCallback(ReceivedPacket), null);
                    }
                    catch (Exception ex)
                    { _logger.FatalException("UDP connection is broken", ex); }
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Removes the Client's entries under its current RemoteEndPoint and Name, then adds it
        /// back by address only; the two steps take the lock separately, and the name entry stays
        /// absent until RegisterName runs again.
        /// </summary>
        internal void Reconnect(Client client)
        {
            _logger.Debug("Client {0} is reconnecting", client);
            RemoveClient(client);
            lock (_clientSync)
            {
                _addressToClient.Add(client.RemoteEndPoint, client);
            }
        }

        private void RemoveClient(Client client)
        {
            _logger.Debug("Removing client {0}", client);
            lock (_clientSync)
            {
                _addressToClient.Remove(client.RemoteEndPoint);
                _nameToClient.Remove(client.Name);
            }
        }

        /// <summary>
        /// The cast holds because this handler is attached only to Clients created in
        /// ReceivedPacket.
        /// </summary>
        private void client_Received(object sender, PacketReceivedEventArgs e)
        {
            if(ReceivedClientPacket != null)
                ReceivedClientPacket(this, new ClientPacketReceivedEventArgs((Client)sender, e.Command, e.Sensitive, e.Data));
        }

        /// <summary>
        /// Binds a name to a Client that must still be in the address map, otherwise it throws. A
        /// different Client already holding the name is replaced in the map and closed after the
        /// lock is released.
        /// </summary>
        internal void RegisterName(string name, Client client)
        {
            Client oldClient;
            lock (_clientSync)
            {
                // ContainsValue scans every entry, so this check grows linearly with the number of
                // known clients.
                if (!_addressToClient.ContainsValue(client))
                {
                    //Client is not registered anymore, but may have reconnected i the meantime?
                    InvalidOperationException ex = new InvalidOperationException(
                        String.Format("Client {0} tries to register name, but the client has not be known before", client));
                    _logger.FatalException("Internal error while registering name of client", ex);
                    throw ex;
                }
                _nameToClient.TryGetValue(name, out oldClient);
                _nameToClient[name] = client;
            }
            if (oldClient != null)
            {
                // Registering the same Client under the same name again only overwrites the entry
                // and logs nothing.
                if (oldClient != client)
                {
                    _logger.Info("Disconnection client {0}, because client {1} connected with the same serial number", oldClient, client);
                    oldClient.Close();
                }
            }
            else
                _logger.Info("New client connected: {0}", client);
        }

        /// <summary>
        /// Builds a reply in the same line format ProtocolHeader parses: a command line, Key=Value
        /// lines, then an empty line. With host name "A" and HERMES_TCP set the bytes are
        /// "HELLO_CLIENT\nName=A\nProtocol=HERMESTCP\n\n".
        /// </summary>
        internal void SendHelloClient(IPEndPoint clientEndPoint, Protocol protocol)
        {
            string payload = "HELLO_CLIENT\nName=" + _hostName + "\n";
            if ((protocol & Protocol.HERMES_TCP) != 0)
            {
                payload += "Protocol=HERMESTCP\n";
            }
            payload += "\n";
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(payload);
            _socket.SendTo(bytes, clientEndPoint);
        }

        /// <summary>
        /// Returns null when no Client has registered the name.
        /// </summary>
        internal Client GetClientByName(string name)
        {
            Client client;
            lock (_clientSync)
            {
                _nameToClient.TryGetValue(name, out client);
            }
            return client;
        }

        /// <summary>
        /// Sets _closed before closing the socket so the pending receive callback ends instead of
        /// re-arming. Clients are copied out under the lock and closed after it is released; a
        /// second call does nothing.
        /// </summary>
        internal void Close()
        {
            if (!_closed)
            {
                _logger.Debug("Closing Udp Endpoint");
                _closed = true;
                _socket.Close();
                List<Client> clients;
                lock (_clientSync)
                {
                    clients = new List<Client>(_addressToClient.Values);
                    _addressToClient.Clear();
                    _nameToClient.Clear();
                }
                foreach (Client client in clients)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Unlike Reconnect, the Client is not added back, so later datagrams from its address
        /// create a new Client.
        /// </summary>
        internal void CloseClient(Client receiver)
        {
            RemoveClient(receiver);
            receiver.Close();
        }

        internal void OnClientConnected(Client client)
        {
            if (ClientConnected != null)
                ClientConnected(this, new ClientConnectedEventArgs(client));
        }

        /// <summary>
        /// Parses the text header at the start of a datagram: the first line is the command, each
        /// later line is Name=Value, a line without '=' becomes an option with an empty value, and
        /// an empty line ends the header. HeaderSize is the offset just past that empty line, where
        /// any payload starts.
        /// </summary>
        public class ProtocolHeader
        {
            public ProtocolHeader(byte[] packet, int size)
            {
                string line;
                // For "PING\nA=1\n\nxyz" the command is "PING", option A maps to "1", and the
                // empty line at index 9 makes HeaderSize 10.
                int index = ReadLine(0, packet, size, out line);
                _command = line;
                while (true)
                {
                    index = ReadLine(index, packet, size, out line);
                    if (line == String.Empty)
                        break; //End of package.
                    int nameIndex = line.IndexOf('=');
                    string name;
                    string value;
                    if (nameIndex != -1)
                    {
                        name = line.Substring(0, nameIndex);
                        value = line.Substring(nameIndex + 1);
                    }
                    else
                    {
                        name = line;
                        value = String.Empty;
                    }
                    // Add throws on a repeated option name, which the receive callback treats as a
                    // malformed packet.
                    _options.Add(name, value);
                }
                _headerSize = index;
            }

            /// <summary>
            /// Scans from start for a 0x0a byte and returns the index just after it, giving the
            /// bytes before it as the line; a carriage return before the newline stays in the line.
            /// Reaching size first throws.
            /// </summary>
            private int ReadLine(int start, byte[] packet, int size, out string line)
            {
                System.Text.Encoding encoding = System.Text.Encoding.ASCII;
                int index = start;
                while (index < size)
                {
                    if (packet[index] == 0x0a)
                    {
                        line = encoding.GetString(packet, start, index - start);
                        return index + 1;
                    }
                    index++;
                }
                throw new InvalidOperationException("Packet header contains no end marker");
            }

            string _command;
            int _headerSize;
            Dictionary<string, string> _options = new Dictionary<string, string>();

            public string Command
            {
                get { return _command; }
            }
            public int HeaderSize
            {
                get { return _headerSize; }
            }
            public string GetOptionValue(string optionName)
            {
                string value;
                // Yields null for an option that is absent.
                _options.TryGetValue(optionName, out value);
                return value;
            }

            public override string ToString()
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append("cmd=");
                b.Append(Command);
                b.Append("headerSize=");
                b.Append(HeaderSize);
                b.Append("options=[");
                foreach (KeyValuePair<string, string> pair in _options)
                {
                    b.Append(pair.Key);
                    b.Append("=");
                    b.Append(pair.Value);
                    b.Append(";");
                }
                return b.ToString();
            }
        }
    }
}
