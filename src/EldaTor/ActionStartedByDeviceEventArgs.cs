/*
 * Carries a handheld device and two readonly flags, whether an action started and whether it is a
 * range check, as event data.
 */
using System;

namespace EldaTor
{
	public class ActionStartedByDeviceEventArgs : EventArgs
	{
		public readonly DeviceHandheld Device;
		public readonly bool Started;
		public readonly bool RangeCheck;
		public ActionStartedByDeviceEventArgs(DeviceHandheld device, bool started, bool rangeCheck)
			: base()
		{
			this.Device = device;
			this.Started = started;
			this.RangeCheck = rangeCheck;
		}
	}
}
