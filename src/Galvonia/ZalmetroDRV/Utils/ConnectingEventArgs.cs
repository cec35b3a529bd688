/*
 * Event data pairing a ConnectingState with a baud rate. Both are set once in the constructor and
 * are only read afterwards.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Utils
{
	class ConnectingEventArgs : EventArgs
	{
		private ConnectingState _state;
		private int _baudrate;
		
		//Objectconstructor
		public ConnectingEventArgs(ConnectingState state, int baudrate)
		{
			_state = state;
			_baudrate = baudrate;
		}	

		public ConnectingState State { get { return _state; }}
		public int Baudrate { get { return _baudrate;  }}		
	}
}
