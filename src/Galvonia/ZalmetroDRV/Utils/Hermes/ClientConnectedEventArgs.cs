/*
 * Event data naming, by serial number, the client that has just connected on a channel.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
	internal class ClientConnectedEventArgs : EventArgs
	{
		private readonly int _serialNumber;

		public int SerialNumber
		{
			get { return _serialNumber; }
		}

		public ClientConnectedEventArgs(int serialNumber)
		{
			_serialNumber = serialNumber;
		}
	}
}
