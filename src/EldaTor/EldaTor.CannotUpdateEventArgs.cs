/*
 * Bundles a device, the reason it cannot be updated and an exception as readonly event data.
 */
using System;

namespace EldaTor
{
	public class CannotUpdateEventArgs: EventArgs
	{
		public readonly Device Device;
		public readonly CannotUpdateReason Reason;
		public readonly Exception Exception;
		public CannotUpdateEventArgs(Device device, CannotUpdateReason reason, Exception exception)
			: base()
		{
			this.Device = device;
			this.Reason = reason;
			this.Exception = exception;
		}
	}
}
