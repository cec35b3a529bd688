using System;
using System.Text;
using GALVONIA.ZalmetroDRV.Hermes.Maintenance;
using System.Collections.Generic;
namespace GALVONIA.ZalmetroDRV.Hermes.Messaging
{
	/// <summary>
	/// Adds size checks, ids for confirmed messages and device-level events on top of the
	/// maintenance service's messaging commands.
	/// </summary>
	class MessagingImpl : IMessaging
	{
		private Devices.Hermes.HermesDevice _device;

		internal MessagingImpl(Devices.Hermes.HermesDevice device)
		{
			_device = device;
			
			// These subscriptions are removed in Dispose; without that, the device keeps this
			// instance alive and keeps delivering events to it.
			_device.Maintenance.MessageReceived += new EventHandler<Maintenance.ReceivedMessageEventArgs>(Maintenance_MessageReceived);
			_device.Maintenance.MessageConfirmedByDevice += new EventHandler<Maintenance.MessageConfirmedByDeviceEventArgs>(Maintenance_MessageConfirmedByDevice);
		}

		#region IMessaging Members

        private bool _isDisposed = false;

        public void EnableMessaging()
        {
			if(_isDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			_device.Maintenance.EnableMessaging();
        }


        #region SendMessage
        delegate void SendMessageDelegate(string address, string message);
        delegate void SendMessageExDelegate(Message message);
	
		/// <summary>
		/// Sends the text message over the hermes protocol to the device
		/// </summary>
		/// <param name="address">The sender of the message</param>
		/// <param name="message">The message to send</param>
        [Obsolete("Use SendMessage(Message)")]
        public void SendMessage(string address, string message)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // Only the text is measured; the sender string is not included in the limit.
            if(Encoding.UTF8.GetByteCount(message) > MaintenanceService.MAX_MESSAGE_SEND_SIZE)
			{
				throw new InvalidOperationException(string.Format("The size of the message must not exceed {0} bytes, but the passed message needs {1} bytes", MaintenanceService.MAX_MESSAGE_SEND_SIZE, Encoding.UTF8.GetByteCount(message)));
			}

            // The send is queued through the device's BeginInvoke, so sizes are checked on the
            // calling thread but the send happens there.
            _device.BeginInvoke(new SendMessageDelegate(SendMessageInternal), address, message);
        }

		public void SendMessage(Message message)
		{
			if(_isDisposed) 
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			if(Encoding.UTF8.GetByteCount(message.Text) > MaintenanceService.MAX_MESSAGE_SEND_SIZE)
			{
				throw new InvalidOperationException(string.Format("The size of the message must not exceed {0} bytes, but the passed message needs {1} bytes", MaintenanceService.MAX_MESSAGE_SEND_SIZE, Encoding.UTF8.GetByteCount(message.Text)));
			}

            _device.BeginInvoke(new SendMessageExDelegate(SendMessageExInternal), message);
		}

		private void SendMessageInternal(string address, string message)
		{
			_device.Maintenance.SendMessage(address, message);
		}

		private void SendMessageExInternal(Message message)
		{
			// The id is -1 for messages that do not need confirmation, and those are sent with the
			// plain opcode.
			int id = AttachMessage(message);
            if (id > -1) _device.Maintenance.SendMessage((ushort)id, message.From, message.Text);
            else _device.Maintenance.SendMessage(message.From, message.Text);
		}

		private int _nextId = 0;
		private Dictionary<int, Message> _messageMap = new Dictionary<int,Message>();
		/// <summary>
		/// Attaches a Message to the device and returns a message id which should be used as unique id for the next command sent through the interface 
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		private int AttachMessage(Message message)
		{
			// Ids are 16-bit, so at most 65536 distinct ids can wait for confirmation at once.
			if(_messageMap.Count > 65535) throw new InvalidOperationException("To many messages waitong for acknowledge");

			int id = -1;
			if(message.Confirm)
			{
				// Skips ids still waiting for confirmation, wrapping from 65535 back to 0.
				while(_messageMap.ContainsKey(_nextId))
				{
					_nextId++;
					_nextId &= 0xffff; //wrap around at 65535
				}
				_messageMap[_nextId] = message;

				id = _nextId;
			}

			try
			{
				message.AttachToDevice(_device, id);
				// Advancing after each send keeps a just-confirmed id from being reused at once.
				// Unconfirmed messages advance the counter too.
				_nextId++;
				_nextId &= 0xffff;
			}
			catch(Exception)
			{
				//Don't leave a wrong map
                if (id > -1) _messageMap.Remove(id);

				throw;
			}
			return id;
		}
		#endregion
		#region ReceivedMessage
		private EventHandler<ReceivedMessageEventArgs> _ReceivedMessage;
		public event EventHandler<ReceivedMessageEventArgs> ReceivedMessage
		{
			add { _ReceivedMessage += value; }
			remove { _ReceivedMessage -= value; }
		}

		void Maintenance_MessageReceived(object sender, Maintenance.ReceivedMessageEventArgs e)
		{
			if(_ReceivedMessage != null)
			{
				_ReceivedMessage(this, new ReceivedMessageEventArgs(_device, e.Message));
			}
		}

		#endregion

		#region MessageConfirmed
		private EventHandler<MessageAcknowledgedEventArgs> _MessageConfirmed;
		public event EventHandler<MessageAcknowledgedEventArgs> MessageAcknowledged
		{
			add { _MessageConfirmed += value; }
			remove { _MessageConfirmed -= value; }
		}

		private void Maintenance_MessageConfirmedByDevice(object sender, Maintenance.MessageConfirmedByDeviceEventArgs e)
		{
			//Do we know this message?
		    Message m;
            // Ids the device returns that are not in the map, such as from an earlier session, are
            // ignored. Confirmed entries are removed from the map here.
            if (_messageMap.TryGetValue(e.Id, out m))
		    {
				_messageMap.Remove(e.Id);
				// The message is detached whether or not anyone subscribes.
				m.Detach();
				if(_MessageConfirmed != null)
				{
                    _MessageConfirmed(this, new MessageAcknowledgedEventArgs(m));
				}
		    }
		}

		/// <summary>
		/// Cleaning up on dispose ...
		/// </summary>
		internal void Dispose()
		{
			_device.Maintenance.MessageReceived -= new EventHandler<Maintenance.ReceivedMessageEventArgs>(Maintenance_MessageReceived);
			_device.Maintenance.MessageConfirmedByDevice -= new EventHandler<Maintenance.MessageConfirmedByDeviceEventArgs>(Maintenance_MessageConfirmedByDevice);

			_isDisposed = true;

			// Detaches pending messages so their ids read as -1, but leaves the map filled.
			foreach (Message currentMsg in _messageMap.Values)
			{
				currentMsg.Detach();
			}
		}
		#endregion
		#endregion
	}
}
