/*
 * Opens a TCP connection to the device on fixed port 7005 while it is being constructed, so a
 * failed connect makes construction throw. It hands out the connection's one network stream for
 * both requests and responses, and disposing it closes the client.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;
using AlroVo;

namespace EldaTor.Rubicon
{
	class RubiconChannel : IRubiconChannel
	{
		const int rubiconPort = 7005;

		private IPEndPoint _endPoint;
		private TcpClient _client = new TcpClient();

		public RubiconChannel (IPAddress address)
		{
			_endPoint = new IPEndPoint(address, rubiconPort);
			Connect();
		}

		void Connect()
		{
			_client.Connect(_endPoint);
		}

		#region IRubiconChannel implementation

		/// <summary>
		/// Request and response streams are the same stream object, so reads and writes share one
		/// connection and must not be interleaved.
		/// </summary>
		public Stream GetRequestStream ()
		{
			return _client.GetStream();
		}

		public Stream GetResponseStream ()
		{
			return _client.GetStream();
		}

		#endregion

		#region IDisposable implementation

		public void Dispose ()
		{
			if (_client != null)
			{
				((IDisposable)_client).Dispose();
			}
		}

		#endregion

	}
}
