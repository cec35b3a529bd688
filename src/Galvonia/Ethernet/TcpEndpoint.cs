/*
 * Connects to a remote TCP peer and exchanges framed packets with it. Each frame is a 4-byte
 * header (command byte, sensitive-flag byte, 16-bit little-endian payload length) followed by the
 * payload. After the asynchronous connect completes, receiving alternates between reading a header
 * and reading its payload, repeating each read until it is complete. Each finished frame raises
 * Received before the next header read begins. Send writes a whole frame in one blocking call, and
 * every socket error or remote close ends in Close, which shuts the socket once and raises
 * Disconnected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using NLog;

namespace GALVONIA.Ethernet
{
    class TcpEndpoint
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.Ethernet.TcpEndpoint");

        private Socket _socket;
        /// <summary>
        /// Header buffer reused for every frame; the next header read only starts after the
        /// previous frame was delivered.
        /// </summary>
        private byte[] _header = new byte[4];
        private byte[] _data = null;
        /// <summary>
        /// Bytes still missing from the current header or payload read; the next read offset is the
        /// buffer length minus this value.
        /// </summary>
        private int _pendingBytes = 0;
        /// <summary>
        /// Set once by CloseConnection and read without the lock by Send, so sending stops after
        /// close.
        /// </summary>
        private volatile bool _closed = false;
        private object _closeLock = new object();

        public TcpEndpoint(IPEndPoint remoteEndpoint)
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The constructor returns before the connect finishes, and nothing is read until
            // Connected runs.
            _socket.BeginConnect(remoteEndpoint, new AsyncCallback(Connected), null);
        }

        private void Connected(IAsyncResult result)
        {
            try
            {
                _socket.EndConnect(result);
                BeginReceiveHeader();
            }
            catch (SocketException ex)
            {
                _logger.ErrorException("Exception while receiving", ex);
                Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void BeginReceiveHeader()
        {
            _pendingBytes = _header.Length;
            _socket.BeginReceive(_header, 0, _header.Length, SocketFlags.None, new AsyncCallback(ReceivedHeader), null);
        }

        private void ReceivedHeader(IAsyncResult result)
        {
            try
            {
                int bytesReceived = _socket.EndReceive(result);
                if (bytesReceived == 0)
                {
                    _logger.Error("Connection closed while receiving the Tcp command header");
                    Close();
                    return;
                }
                // Short read: with 4 pending and 1 received, 3 remain and the next read fills the
                // header from offset 1.
                if (bytesReceived < _pendingBytes)
                {
                    _pendingBytes -= bytesReceived;
                    _socket.BeginReceive(_header, _header.Length - _pendingBytes, _pendingBytes, SocketFlags.None, new AsyncCallback(ReceivedHeader), null);
                    return;
                }
                // Length is little-endian: header bytes 0x10 and 0x01 give 0x0110 = 272 payload
                // bytes.
                int dataSize = _header[2] | (_header[3] << 8);
                _data = new byte[dataSize];
                _pendingBytes = dataSize;
                _socket.BeginReceive(_data, 0, dataSize, SocketFlags.None, new AsyncCallback(ReceivedData), null);
            }
            catch (SocketException ex)
            {
                _logger.ErrorException("Exception while receiving", ex);
                Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void ReceivedData(IAsyncResult result)
        {
            try
            {
                int bytesReceived = _socket.EndReceive(result);
                if (bytesReceived == 0)
                {
                    _logger.Error("Connection close while reading data");
                    Close();
                    return;
                }
                if (bytesReceived < _pendingBytes)
                {
                    _pendingBytes -= bytesReceived;
                    _socket.BeginReceive(_data, _data.Length - _pendingBytes, _pendingBytes, SocketFlags.None, new AsyncCallback(ReceivedData), null);
                    return;
                }
                // A frame is delivered only once its payload is complete; header byte 0 is the
                // command and byte 1 equal to 1 marks it sensitive.
                if (Received != null)
                {
                    DataPackageView commandData = new DataPackageView(_data, 0, _data.Length);
                    //We could have added this into the data but it was to tough with the payload appended on the right as it always was.
                    Command cmd = (Command)_header[0];
                    Received(this, new PacketReceivedEventArgs(cmd, _header[1] == 1, commandData));
                }
                // Handlers run inside this callback before the next header read starts, so _header
                // still holds this frame's header while they run.
                BeginReceiveHeader();
            }
            catch (SocketException ex)
            {
                _logger.ErrorException("Exception while receiving", ex);
                Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        internal void Close()
        {
            bool closedNow = false;
            try
            {
                closedNow = CloseConnection();
            }
            catch
            {
            }
            // Disconnected fires only for the call that actually closed the socket, so repeated or
            // concurrent Close calls raise it at most once.
            if(closedNow && Disconnected != null)
                Disconnected(this, EventArgs.Empty);
        }

        internal bool CloseConnection()
        {
            bool closed;
            lock (_closeLock)
            {
                // The test and the set happen under the lock, so exactly one caller sees the
                // change from open to closed.
                closed = !_closed;
                _closed = true;
            }

            if (closed)
            {
                try
                {
                    // Shutdown errors are ignored so that the socket is still closed.
                    _socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                }
                _socket.Close();
            }
            return closed;
        }

        public void Send(Command cmd, bool sensitive, IList<byte> data)
        {
            // After close, sends are dropped silently instead of throwing.
            if (_closed)
            {
                return;
            }
            try
            {
                int length = data.Count;
                //4 byte header -
                //1 byte command
                //1 byte sensitive flag
                //2 bytes length word
                 byte[] header = {
                (byte)cmd, 
                (byte)(sensitive ? 0x01 : 0x00),
                (byte)((length & 0x00FF)),
                (byte)((length & 0xFF00) >> 8) 
                };

                // Header and payload are joined into one buffer so the frame goes out in a single
                // Send call.
                byte[] payload = new byte[header.Length + data.Count];
                header.CopyTo(payload, 0);
                data.CopyTo(payload, header.Length);
                _socket.Send(payload);
            }
            catch (SocketException ex)
            {
                _logger.ErrorException("Exception while sending", ex);
                Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public event EventHandler<PacketReceivedEventArgs> Received;

        public event EventHandler Disconnected;
    }
}
