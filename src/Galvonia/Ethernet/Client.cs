/*
 * Tracks one remote device found over UDP. A HELLO_HOST packet records the device's name and
 * agrees a protocol, and a later GO packet opens a TCP endpoint to the port the device names. From
 * then on, incoming TCP packets are logged and passed on through Received, and Send writes through
 * the same endpoint. UDP packets arrive through ReceivedPacket, which acts according to the
 * connection state, and a per-client refuser ignores a repeated HELLO_HOST or GO that arrives
 * within 500 ms of the last accepted one. The UdpEndpoint given to the constructor is called back
 * to reply, to report the connection and to register the client under its name.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using NLog;
using GALVONIA.ZalmetroDRV.Utils.Logging;

namespace GALVONIA.Ethernet
{
    internal class Client
    {
        /// <summary>
        /// Protocol events go to this logger, and raw TCP traffic goes to the separate channel
        /// logger below, so each can be switched on by itself.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GALVONIA.Ethernet.Client");
        private static Logger _tcpDataLogger = LogManager.GetLogger("GALVONIA_TCP_CHANNEL");
        private const int MAX_PAYLOAD_SIZE = 4096;
        private const int UDP_PACKAGE_REFUSE_TIME_MS = 500;
        internal const string HERMES_TCP_ID = "HERMESTCP";

        private readonly IPEndPoint _clientEndPoint;
        private UdpEndpoint _endpoint;
        private TcpEndpoint _tcpEndpoint;
        private UdpPackageRefuser _updPackageRefuser;

        /// <summary>
        /// Starts as DISCONNECTED, and only a HELLO_HOST that carries a Name moves it to
        /// CONNECTING. Nothing in this file moves it on or back, so later HELLO_HOST and GO packets
        /// are still handled after connecting.
        /// </summary>
        private ClientState _state = ClientState.DISCONNECTED;
        /// <summary>
        /// Holds the protocols that were both offered in HELLO_HOST and permitted by
        /// _allowedProtocols.
        /// </summary>
        private Protocol _protocols = Protocol.NONE;
        private Protocol _allowedProtocols = Protocol.NONE;
        private string _name = string.Empty;

        public Client(UdpEndpoint enpoint, IPEndPoint clientEndPoint, Protocol allowedProtocols)
        {
            // A client with no allowed protocol could never agree on TCP, so construction fails.
            if (allowedProtocols == Protocol.NONE)
                throw new InvalidOperationException("Must specify at least one allowed protocol");
            _allowedProtocols = allowedProtocols;
            _clientEndPoint = clientEndPoint;
            _endpoint = enpoint;
            _updPackageRefuser = new UdpPackageRefuser(TimeSpan.FromMilliseconds(UDP_PACKAGE_REFUSE_TIME_MS));
        }

        internal IPEndPoint RemoteEndPoint
        {
            get { return _clientEndPoint; }
        }

        public string Name
        {
            get{ return _name; }
        }

        public int MaxPayloadSize
        {
            get{ return MAX_PAYLOAD_SIZE; }
        }

        /// <summary>
        /// Packets that arrive in any state other than DISCONNECTED or CONNECTING are dropped
        /// without logging.
        /// </summary>
        internal void ReceivedPacket(UdpEndpoint.ProtocolHeader header, byte[] data, int dataSize)
        {
            switch (_state)
            {
                case ClientState.DISCONNECTED:
                    DisconnectedReceivedPacket(header, data, dataSize);
                    break;
                case ClientState.CONNECTING:
                    ConnectingReceivedPacket(header, data, dataSize);
                    break;
                default:
                    break;
            }
        }
        private void ConnectingReceivedPacket(UdpEndpoint.ProtocolHeader header, byte[] data, int dataSize)
        {
            if (header.Command == "HELLO_HOST")
            {
                HandleHelloHost(header);
                return;
            }
            if (header.Command == "GO")
            {
                _logger.Debug("ClientInstance received 'GO'");
                 // Only one GO per 500 ms is acted on. The time is marked before the options are
                 // read, so a GO with an unknown protocol still blocks the next one.
                 if(_updPackageRefuser.IsGoAllowed())
                 {
                     _logger.Debug("ClientInstance accepted 'GO'"); 
                    _updPackageRefuser.SetGoProcessing();
                    string protocolString = header.GetOptionValue("Protocol");
                    if (protocolString == HERMES_TCP_ID)
                    {
                        string tcpPort = header.GetOptionValue("Port");
                        // int.Parse throws if the Port value is not a valid integer.
                        int port = int.Parse(tcpPort);
                        // A second accepted GO means the device connected again, so the old TCP
                        // endpoint is closed and the UdpEndpoint is told before a new endpoint
                        // replaces it.
                        if (_tcpEndpoint != null)
                        {//Ethernet-device reconnected. Use it on the clientside!
                            _tcpEndpoint.Close();
                            _endpoint.Reconnect(this);
                        }
                        _endpoint.OnClientConnected(this);
                        // The new endpoint uses the address the UDP packet came from, together
                        // with the port the device sent.
                        _tcpEndpoint = new TcpEndpoint(new IPEndPoint(_clientEndPoint.Address, port));
                        _tcpEndpoint.Received += new EventHandler<PacketReceivedEventArgs>(_tcpEndpoint_Received);
                        _tcpEndpoint.Disconnected += new EventHandler(_tcpEndpoint_Disconnected);
                        _endpoint.RegisterName(_name, this);
                    }
                    else if (protocolString == String.Empty)
                    {
                        //Backward compatible OM4 - Not supported
                        _logger.Error("Old Client " + this.ToString() + " tries to connect: Not supported");
                    }
                    else
                        _logger.Error("Received invalid protocol type '" + protocolString + "'");
                }
                else
                {
                   _logger.Debug("ClientInstance refused 'GO'");
                }
                 return;
            }
        }

        private void _tcpEndpoint_Disconnected(object sender, EventArgs e)
        {
            OnDisconnected();
        }

        private static string BuildLogData(bool input, string name, Command cmd, IList<byte> data)
        {
            StringBuilder b = new StringBuilder(1024);
            b.Append("CMD=");
            b.Append(cmd.ToString());
            b.Append(" ");
            OMTeleLogFormater.AppendLog(b, input, name, data);
            return b.ToString();
        }
        private void DoTcpLog(bool input, string name, Command cmd, IList<byte> data)
        {
            // The check skips building the log string when debug logging is off.
            if (_tcpDataLogger.IsDebugEnabled)
            {
                _tcpDataLogger.Debug(BuildLogData(input, name, cmd, data));
            }
        }
        /// <summary>
        /// Writes only the command and header and never the payload bytes.
        /// </summary>
        private void DoTcpLogSensitive(bool input, string name, Command cmd)
        {
            if (_tcpDataLogger.IsDebugEnabled)
            {
                StringBuilder b = new StringBuilder(1024);
                b.Append("CMD=");
                b.Append(cmd.ToString());
                b.Append(" ");
                OMTeleLogFormater.AppendLogHeader(b, input, name);
                b.Append(" Sensitive data");
                _tcpDataLogger.Debug(b.ToString());
            }
        }

        private void _tcpEndpoint_Received(object sender, PacketReceivedEventArgs e)
        {
            // With no subscriber, the packet is neither logged nor passed on.
            if(Received != null)
            {
                if(e.Sensitive)
                    DoTcpLogSensitive(true, _name, e.Command);
                else
                    DoTcpLog(true, _name, e.Command, e.Data);
                Received(this, e);
            }
        }

        private void HandleHelloHost(UdpEndpoint.ProtocolHeader header)
        {
            if (_updPackageRefuser.IsHelloHostAllowed())
            {
                // The time is marked before the Name check, so a HELLO_HOST without a Name still
                // blocks further ones for 500 ms.
                _updPackageRefuser.SetHelloHostProcessing();
                _logger.Debug("Client.HandleHelloHost - " + header.ToString());
                string clientName = header.GetOptionValue("Name");
                if (clientName == null)
                {
                    _logger.Error("HELLO_HOST packet from {0} does not contain a Name", _clientEndPoint);
                    return;
                }
                _name = clientName;
                _state = ClientState.CONNECTING;
                _protocols = Protocol.NONE;
                Protocol first = Protocol.NONE;
                string clientProtocols = header.GetOptionValue("Protocols");
                if (clientProtocols != null)
                {
                    // For example, a Protocols value of "HERMESTCP;X" sets HERMES_TCP and ignores
                    // X. The result is then masked by the allowed set, so if HERMES_TCP is not
                    // allowed, first stays NONE.
                    string[] protocolNames = clientProtocols.Split(new char[] { ';' });
                    foreach (String protocolName in protocolNames)
                    {
                        if (protocolName == HERMES_TCP_ID)
                        {
                            _protocols |= Protocol.HERMES_TCP;
                        }
                    }
                }
                _protocols &= _allowedProtocols;
                if ((_protocols & Protocol.HERMES_TCP) != 0)
                {
                    _logger.Info("Using Galvonia TCP protocol");
                    first = Protocol.HERMES_TCP;
                }
                else
                {
                    _logger.Error("Client {0} does not support the OMTCP protocol, client version may be outdated", this);
                }

                // The reply is sent even when no protocol matched, and in that case it carries
                // NONE.
                _endpoint.SendHelloClient(_clientEndPoint, first);
            }
            else
            {
                _logger.Debug("HELLO_HOST telegram refused");
            }
        }

        private void DisconnectedReceivedPacket(UdpEndpoint.ProtocolHeader header, byte[] data, int dataSize)
        {
            if (header.Command == "HELLO_HOST")
            {
                HandleHelloHost(header);
                return;
            }

            // Only HELLO_HOST is handled before connecting; any other command is logged and
            // dropped.
            _logger.Error("Received invalid command while in the disconnected state: {0}", header.Command);
        }
        internal void OnDisconnected()
        {
            if (Disconnected != null)
                Disconnected(this, EventArgs.Empty);
        }
        /// <summary>
        /// Does nothing until an accepted GO has created the TCP endpoint, and the log entry is
        /// written before the bytes are handed to the endpoint.
        /// </summary>
        public void Send(Command cmd, bool sensitive, IList<byte> data)
        {
            if (_tcpEndpoint != null)
            {
                if(sensitive)
                    DoTcpLogSensitive(false, _name, cmd);
                else
                    DoTcpLog(false, _name, cmd, data);
                _tcpEndpoint.Send(cmd, sensitive, data);
            }
        }

        public event EventHandler<PacketReceivedEventArgs> Received;

        public event EventHandler Disconnected;

        /// <summary>
        /// Closes only the TCP side and leaves the state and the name unchanged.
        /// </summary>
        public void Close()
        {
            _logger.Debug("Closing client {0}", this);
            if(_tcpEndpoint != null)
                _tcpEndpoint.Close();
        }

        /// <summary>
        /// Used by the log messages above that format the client with {0}.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Ethernet.Client(remoteEndpoint={0}, name={1}", _clientEndPoint, _name);
        }
    }
}
