/*
 * Runs a range check for one handheld device. Start registers it in a static list shared by all
 * instances, announces it and arms a 5 second timer; each telegram calls CalculateProgress, which
 * counts it, writes a progress value once per window and tracks the longest gap between telegrams.
 * A timer tick without a telegram stops the check and marks a communication error, and a later
 * telegram revives it.
 */
using System;
using System.Collections.Generic;
using AlroVo;
using static EldaTor.EldaTor;

namespace EldaTor.States
{
	internal class RangeCheck : IZalmetroTimerUser
	{
		private const double calculationSecs = 5;
		private const int calculationTimer = (int)(calculationSecs * 1000);
		private DeviceHandheld _device = null;		
		private int _serialNumber = 0;
		private int _cnt = 0;
		private int _lastCount = 0;
		private double _maxAnswerTime = 0;
		private bool _maxAnswerTimeChanged = false;
		private DateTime lastTime;
		private bool gotTelegram = false;
		private bool stopped = false;
		/// <summary>
		/// Starts at MaxValue so the first telegram's gap is negative and never counts as a maximum
		/// answer time.
		/// </summary>
		private DateTime _lastTelegram = DateTime.MaxValue;
		internal RangeCheck(Device device)
		{
			_device = (DeviceHandheld)device;
			_serialNumber = device.Serialnumber;
		}
		~RangeCheck()
		{
			if (!stopped)
			{
				ZalmetroLog.WriteLine("RangeCheck for " + _serialNumber + " is finalized but not stopped!");
				StopLocalsAndStatics();
			}
		}
		internal int Count
		{
			get { return _cnt; }
		}
		/// <summary>
		/// Pads the count to five characters, for example 7 becomes "  7  ", 42 " 42  ", 123 " 123
		/// " and 1234 "1234 "; the count wraps past 9999, so longer strings do not occur.
		/// </summary>
		internal string CountAsText
		{
			get
			{
				int count = Count;
				string countString = count.ToString();
				string start = string.Empty;
				string end = string.Empty;
				switch (countString.Length)
				{
					case 1:
						start = "  "; end = "  ";
						break;
					case 2:
						start = " "; end = "  ";
						break;
					case 3:
						start = " ";end = " ";
						break;
					case 4:
						end = " ";
						break;
				}
				return start + countString + end;
			}
		}
		internal string MaxAnserTimeAsText
		{
			get 
			{
				// Only in extended mode does reading the text clear the changed flag; the stored
				// milliseconds are shown as seconds, so 1234 ms gives "1.23s   ".
				if (LibManager.EldaTorInstance.DoExtendedRangeCheck)
					_maxAnswerTimeChanged = false;
				return Math.Round(_maxAnswerTime/1000,2)+"s   ";
			}
		}
		internal bool MaxAnswerTimeChanged
		{
			get { return _maxAnswerTimeChanged; }
		}
		internal void Start()
		{
			ZalmetroLog.WriteLine("Start Rangecheck device "+ _device.Serialnumber);
			_cnt = 0;
			// A second check for the same serial number is not added to the static list, but this
			// instance still sends the started event and arms its own timer.
			if (RunningRangeChecksContains(_device.Serialnumber))
				ZalmetroLog.WriteLine(_device.Serialnumber + " has already a running range-check");
			else
				runningRangeChecks.Add(this);
			LibManager.EldaTorInstance.SendActionStartedByDeviceEvent(_device, true, true, ShutDownAction.Prevent);
			gotTelegram = false;
			ZalmetroTimer.Watch(this, calculationTimer);
			lastTime = DateTime.Now;
		}
		private bool RunningRangeChecksContains(int serialNumber)
		{
			bool contained=false;
			foreach (RangeCheck r in runningRangeChecks)
				if (r._device.Serialnumber == serialNumber)
				{
					contained = true;
					break;
				}
			return contained;
		}
		private bool StopLocalsAndStatics()
		{
			stopped = true;
			ZalmetroLog.WriteLine("STOP Rangecheck " + _serialNumber + " nrRunningRangeChecks=" + runningRangeChecks.Count);
			ZalmetroTimer.StopWatching(this);
			_lastCount = 0;
			int before = runningRangeChecks.Count;
			runningRangeChecks.Remove(this);
			return runningRangeChecks.Count < before;
		}
		internal void Stop()
		{
			if (StopLocalsAndStatics())
			{
				ZalmetroLog.WriteLine("Stopped range-check " + _device.Serialnumber + " nrRunningRangeChecks=" + RangeCheck.runningRangeChecks.Count);
				_device.Status = Device.Stati.normal;
				// Shutdown is allowed again only when this was the last running check; otherwise
				// no shutdown action is requested.
				LibManager.EldaTorInstance.SendActionStartedByDeviceEvent(_device, false, true, (runningRangeChecks.Count == 0) ? ShutDownAction.Allow : ShutDownAction.None);
			}
		}
		internal void CalculateProgress()
		{
			DateTime timeStamp = DateTime.Now;
			// A telegram after a timeout revives the check: status back to rangechecking,
			// re-registration, appeared and started events, and a fresh timer.
			if (_device.Status == Device.Stati.communication_error)
			{
				ZalmetroLog.WriteLine(_device.Serialnumber + " was in communication-error and reappered");
				_device.Status = Device.Stati.rangechecking;
				if (RunningRangeChecksContains(_device.Serialnumber))
					ZalmetroLog.WriteLine(_device.Serialnumber + " has already a running range-check");
				else
					runningRangeChecks.Add(this);
				ZalmetroLog.WriteLine("fire device appeared event for " + _device.Serialnumber);
				LibManager.EldaTorInstance.fireDeviceAppearedEvent(_device);
				LibManager.EldaTorInstance.SendActionStartedByDeviceEvent(_device, true, true, ShutDownAction.Prevent);
				LibManager.EldaTorInstance.fireShutdwonAllowedEvent(true);
				ZalmetroTimer.Watch(this, calculationTimer);
			}
			gotTelegram = true;
			DoCalculations();
			_cnt++;
			if (_cnt > 9999)
				_cnt = 0;
			// Recorded after DoCalculations so the gap measured there is the time since the
			// previous telegram.
			_lastTelegram = timeStamp;
		}
		private void DoCalculations()
		{
			// um telegrammm eines jeden PPs aufzuzeichnen.
			Rangelog.reportRangeEntry(_device);
			DateTime now = DateTime.Now;
			if ((now - lastTime).TotalMilliseconds >= calculationTimer)
			{
				// Telegrams in the window times two, negated: 12 new telegrams give
				// -(int)(12*10/5) = -24. lastTime advances by exactly one window, so the windows
				// do not drift.
				_device.Progress = -(int)((_cnt - _lastCount) * 10 / calculationSecs);
				_lastCount = _cnt;
				lastTime = lastTime.AddMilliseconds(calculationTimer);
			}
			TimeSpan ts = now - _lastTelegram;
			if (ts.TotalMilliseconds > _maxAnswerTime)
			{
				ZalmetroLog.WriteLine("new max answer time=" + ts.TotalMilliseconds);
				_maxAnswerTime = ts.TotalMilliseconds;
				_maxAnswerTimeChanged = true;
			}
		}
		static List<RangeCheck> runningRangeChecks = new List<RangeCheck>();
		#region IZalmetroTimerUser Members

		public string LogId
		{
			get { return "RangeCheck " + _device.Serialnumber; }
		}

		public void ZalmetroTimerElapsed(int callbackArg)
		{
			if (!gotTelegram)
			{
				ZalmetroLog.WriteLine("It seems device " + _device.Serialnumber + " disappeared during rangecheck");
				ZalmetroLog.WriteLine("No telegram from " + _device.Serialnumber + " for more than 30 seconds -> assume its disappeared...");
				Stop();
				// Set after Stop, which itself sets the status to normal, so the device ends in
				// communication_error and its next telegram revives the check.
				_device.Status = Device.Stati.communication_error;
			}
			else
			{
				ZalmetroTimer.Watch(this, calculationTimer);
				gotTelegram = false;
			}
		}

		#endregion
	}
}
