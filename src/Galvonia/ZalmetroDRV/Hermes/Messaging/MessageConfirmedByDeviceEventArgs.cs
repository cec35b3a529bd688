/*
 * Immutable event data that pairs the device confirming a message with the 16-bit id of that
 * message.
 */
using System;
namespace GALVONIA.ZalmetroDRV.Hermes.Messaging
{
	class MessageConfirmedByDeviceEventArgs : EventArgs
	{
		private readonly IHermesDevice _sender;
		public IHermesDevice Sender { get { return _sender; } }
 
		private readonly ushort _id;
		public ushort Id { get { return _id; } }


		public MessageConfirmedByDeviceEventArgs(IHermesDevice sender, ushort id)
		{
			_sender = sender;
			_id = id;
		}
	}
}
