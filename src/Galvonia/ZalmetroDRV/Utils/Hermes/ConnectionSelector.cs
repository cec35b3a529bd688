/*
 * Puts several Hermes channels behind one IHermesComm. Command blocks received on any channel are
 * re-raised as this object's Received event. The channel on which a client last connected becomes
 * the route for sends to that serial number. When a client connects on one channel, every other
 * channel is told to disconnect that client. Dispose is passed on to all channels, and Start only
 * to those that implement IStartable.
 */
using System;
using System.Collections.Generic;
using System.Net;
using NLog;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
	class ConnectionSelector : IHermesComm, IDisposable, IStartable
	{
		static private Logger _logger = LogManager.GetLogger(typeof(ConnectionSelector).ToString());

		List<IHermesCommChannel> _channels;
		/// <summary>
		/// Maps a serial number to the channel that most recently reported that client as
		/// connected. It is written only in channel_ClientConnected.
		/// </summary>
		Dictionary<int, IHermesCommChannel> _deviceChannels = new Dictionary<int, IHermesCommChannel>();

		public ConnectionSelector(IList<IHermesCommChannel> channels)
		{
			_channels = new List<IHermesCommChannel>(channels);
			foreach (IHermesCommChannel channel in _channels)
			{
				channel.ClientConnected += new EventHandler<ClientConnectedEventArgs>(channel_ClientConnected);
				channel.Received += new EventHandler<CommandBlocksReceivedEventArgs>(channel_Received);
			}
		}

		public void Send(int receiverId, IEnumerable<RawCommandBlock> commandBlocks)
		{
			IHermesCommChannel connectedChannel;
			if (_deviceChannels.TryGetValue(receiverId, out connectedChannel))
			{
				connectedChannel.Send(receiverId, commandBlocks);
			}
			else
			{
				// A receiver that has no recorded channel fails here rather than being sent on an
				// arbitrary channel.
				throw new InvalidOperationException(string.Format("Client with the serial number {0} is not connected while trying to send", receiverId));
			}
		}

		public event EventHandler<CommandBlocksReceivedEventArgs> Received;

		public void Dispose()
		{
			foreach (IHermesCommChannel channel in _channels)
			{
				channel.Dispose();
			}
		}

		public IPAddress GetIPAddress(int receiverId)
		{
			IHermesCommChannel connectedChannel;
			if (_deviceChannels.TryGetValue(receiverId, out connectedChannel))
			{
				return connectedChannel.GetIPAddress(receiverId);
			}
			// An unknown receiver yields null here, whereas Send throws for the same case.
			return null;
		}
		
		void channel_Received(object sender, CommandBlocksReceivedEventArgs e)
		{
			// The channel's event args are passed through unchanged, but the sender becomes this
			// selector.
			if (Received != null) Received(this, e);
		}

		void channel_ClientConnected(object sender, ClientConnectedEventArgs e)
		{
			IHermesCommChannel connectedChannel = (IHermesCommChannel)sender;

			//Disconnect old channels
			foreach (IHermesCommChannel channel in _channels)
			{
				// The reporting channel is skipped so that its fresh connection survives.
				if (channel != connectedChannel)
					channel.DisconnectClient(e.SerialNumber);
			}

			_logger.Info("Client #{0} connected via {1}; using this channel", e.SerialNumber, connectedChannel);
			// Assigning through the indexer overwrites any earlier entry, so a reconnect on
			// another channel moves the client's route there.
			_deviceChannels[e.SerialNumber] = connectedChannel;
		}

		public void Start()
		{
			foreach (IHermesCommChannel channel in _channels)
			{
				IStartable startableChannel = channel as IStartable;
				if (startableChannel != null)
					startableChannel.Start();
			}
		}
	}
}
