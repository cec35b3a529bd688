/*
 * Event arguments that carry the one Device an event concerns, fixed at construction.
 */
using System;

namespace EldaTor
{
	public class DeviceEventArgs : EventArgs
	{
		public readonly Device device;

		public DeviceEventArgs(Device device)
		{
			this.device = device;
		}
	}
}
