/*
 * Fetches the status key/value list from a device's file service once, guarded by a watchdog
 * timer. start marks the device as requesting status, turns off alive checking, arms the timer and
 * runs the request through the device's BeginInvoke. GotStatus collects the entries.
 * OnStatusDownloadFinished then restores alive checking, sets the status to normal or
 * communication error and raises StatusDownloadFinished. A finished flag makes whichever of reply
 * or timeout arrives first the only reported result.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using AlroVo;

namespace EldaTor 
{
	internal class StatusDownloader : IZalmetroTimerUser
	{
		public event EldaTorActionEventHandler StatusDownloadFinished;
		private bool aborted = false;
		private bool finished = false;
		public string LogId { get { return "Statusdownloader "+_device.Serialnumber.ToString(); } }

		private DeviceHermes _device;
		private FileIOService _fioService = null;
		private delegate void TransmitCallerGetStatus(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, FileIOService fioService);
		private IAsyncResult result = null;
		private List<KeyValuePair<string, string>> status = new List<KeyValuePair<string, string>>();

		public StatusDownloader(Device dev)
		{
			// Both casts require a DeviceHermes whose IDevice implements ISol with a
			// FileIOService, or the constructor throws.
			_device = (DeviceHermes)dev;
			_fioService = (FileIOService)((ISol)_device.IDevice).FileIO;
		}

		public void start()
		{
			try
			{
				finished = false;
				_device.Status = Device.Stati.requesting_status;
				_device.CheckAlive = false;
				ZalmetroTimer.Watch(this, LibManager.EldaTorInstance.HermesGetStatusTimeout);
				// The IAsyncResult is kept so that EventThreadGetStatus can pass it to EndInvoke.
				result = ((IHermesDevice)_device.IDevice).BeginInvoke(new TransmitCallerGetStatus(EventThreadGetStatus), _device.IDevice, _fioService);

			}
			catch (Exception ex)
			{
				// Exceptions are only logged. If the timer was already armed, the watchdog still
				// ends the request with Timeout.
				ZalmetroLog.WriteLine(_device + " ex:" + ex);
			}
		}

		private void EventThreadGetStatus(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, FileIOService fioService)
		{
			// GotStatus is the reply callback, and Transmit sends the queued request to the
			// device.
			fioService.GetStatus(GotStatus, null);
			iDevice.Transmit();
			((IHermesDevice)_device.IDevice).EndInvoke(result);
		}

		private void OnStatusDownloadFinished(EldaTorActionResult result)
		{
			// A late reply after a timeout, or a timeout after a reply, returns here, so the event
			// fires once.
			if (finished)
				return;
			finished = true;
			ZalmetroTimer.StopWatching(this);
			_device.CheckAlive = true;
			// Timeout maps to communication_error, and any other result maps to normal.
			_device.Status = result == EldaTorActionResult.Timeout ? Device.Stati.communication_error : Device.Stati.normal;
			LibManager.EldaTorInstance.fireStateAdditionalInfoChangedEvent(_device);
			if (StatusDownloadFinished != null)
				StatusDownloadFinished(this, new EldaTorActionEventArgs(result));
		}

		private void GotStatus(StatusEntry[] entries, object arg)
		{
			// After Abort, entries are dropped; the finished event fires only if no result was reported yet.
			if (!aborted)
				foreach (StatusEntry e in entries) 
					status.Add(new KeyValuePair<string, string>(e.Key, e.Value));
			
			OnStatusDownloadFinished(EldaTorActionResult.Okay);
		}
		
		#region IZalmetroTimerUser implementation 

		public void ZalmetroTimerElapsed(int callbackArg)
		{
			// The watch is stopped before reporting, so the timer does not fire again.
			ZalmetroTimer.StopWatching(this);
			watchdog_Elapsed(this, EventArgs.Empty);
		}

		private void watchdog_Elapsed(object sender, EventArgs e)
		{
			OnStatusDownloadFinished(EldaTorActionResult.Timeout);
		}

		#endregion

		public List<KeyValuePair<string, string>> Status { get { return status; } }

		public void Abort()
		{
			aborted = true;

			// Abort reports no result itself. It re-arms the watchdog with zero and leaves
			// reporting to the timer or reply path, whichever comes first.
			ZalmetroTimer.Watch(this, 0);
			_device.CheckAlive = true;
		}
	}
}
