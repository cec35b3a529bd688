using System;
namespace GALVONIA.ZalmetroDRV.Hermes.Messaging
{
	/// <summary>
	/// A text message with optional device confirmation. An instance can be attached to a device
	/// only once, and Detach does not make it sendable again.
	/// </summary>
	class Message
	{
		private Devices.Hermes.HermesDevice _device;
		private string _text, _from;
		
		/// <summary>
		/// -1 means no id was assigned, either because the message is unattached or because it
		/// needs no confirmation.
		/// </summary>
		private int _id = -1;
		private bool _confirm = false;
		private bool _attached = false;

        private object _tag;
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

		/// <summary>
		/// Gets the sender of the message
		/// </summary>
		public string From
		{
			get { return _from; }
            set { _from = value; }
		}

		/// <summary>
		/// Gets the text of the message
		/// </summary>
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the message should be confirmed by the device, or not.
		/// </summary>
		public bool Confirm
		{
			get { return _confirm; }
			set { _confirm = value; }
		}

		/// <summary>
		/// Constructor for use with .Net defaults, which indicate an unused message which can be passed to the device later
		/// </summary>
		/// <param name="from"></param>
		/// <param name="text"></param>
		public Message(string from, string text) : this(from, text, false)
		{ }
		public Message(string from, string text, bool confirm)
		{
			_text = text;
			_from = from;
			_confirm = confirm;
		}
		public Message() : this(string.Empty, string.Empty)
		{ }

		internal void AttachToDevice(Devices.Hermes.HermesDevice device, int id)
		{
			// _attached is never reset, so a second send of the same instance always throws, even
			// after Detach.
			if(_device != null || _attached) throw new InvalidOperationException("The message is already attached to a device. Each instance may only be sent once.");

			_device = device;
			_id = id;
			_attached = true;
		}
		internal void Detach()
		{
			_device = null;
			_id = -1;
		}
	}
	/// <summary>
	/// EvetnARgs for MessageAcknowledged
	/// </summary>
	class MessageAcknowledgedEventArgs : EventArgs
	{
		private readonly Message _message;
		/// <summary>
		/// The message that was acknowledged
		/// </summary>
		public Message Message { get { return _message; } }

		public MessageAcknowledgedEventArgs(Message message)
		{
			_message = message;
		}
	}
}
