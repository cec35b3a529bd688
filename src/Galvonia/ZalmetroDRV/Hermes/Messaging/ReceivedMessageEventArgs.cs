/*
 * Immutable event data that carries the text of a message received from a device, together with
 * that device.
 */
using System;
namespace GALVONIA.ZalmetroDRV.Hermes.Messaging
{
	class ReceivedMessageEventArgs : EventArgs
	{
		private readonly IHermesDevice _sender;
		public IHermesDevice Sender { get { return _sender; } }

		private readonly string _message;
		public string Message { get { return _message; } }

		public ReceivedMessageEventArgs(IHermesDevice sender, string message)
		{
			_sender = sender;
			_message = message;
		}
	}
}
