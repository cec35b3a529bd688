/*
 * Downloads a device's log files as a zip into an output directory, then adds a status.txt holding
 * the device's status entries to that zip. Start sets the status to compressing, turns off alive
 * checking, arms a 3-minute watchdog and runs the download in the device's invoke context.
 * Progress callbacks switch to downloading once, record progress and re-arm a 15-second watchdog.
 * On finish, a StatusDownloader runs, and its completion writes status.txt, adds it to the zip,
 * deletes the text file and raises Done. A watchdog expiry or AbortDownload cancels the device
 * download, deletes the output directory and raises Done with Timeout or Abort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using ICSharpCode.SharpZipLib.Zip;
using AlroVo;
using static EldaTor.EldaTor;
using File = System.IO.File;

namespace EldaTor
{
	internal class ZipLogDownloader : IZalmetroTimerUser, ILogDownloader
	{
		private DeviceHermes _device;
		private string _zipFileName = "logfile.zip";
		private string _outDir;
		/// <summary>
		/// This window is re-armed on every progress step before 100.
		/// </summary>
		private static TimeSpan logDownloadProgressTimeout = TimeSpan.FromSeconds(15);
		private delegate void DownloadAction();
		private StatusDownloader statusDownloader = null;

		public ZipLogDownloader(Device dev, string outDir)
		{
			_device = (DeviceHermes)dev;
			_outDir = outDir;
		}
		public string LogId { get { return "LogDownloader " + _device.Serialnumber.ToString(); } }

		public event EldaTorActionEventHandler Done;

		/// <summary>
		/// The watchdog is stopped first so it cannot raise a second Done with Timeout. The abort
		/// itself runs asynchronously, while Done with Abort is raised at once.
		/// </summary>
		public void AbortDownload()
		{
			ZalmetroLog.WriteLine(_device.Serialnumber + " Abort");
			ZalmetroTimer.StopWatching(this);
			((IHermesDevice)_device.IDevice).BeginInvoke(new DownloadAction(AbortDownloadInvoke));
			ZalmetroLog.WriteLine(_device.Serialnumber + " download aborted");
			_device.CheckAlive = true;
			if (Done != null)
				 Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Abort));
		}

		public void Start()
		{
			try
			{
				// If the state change fails, Start returns before alive checking is turned off or
				// the download begins, and Done is not raised.
				_device.StatusAdditionalInfo = String.Empty;
				_device.Status = Device.Stati.logfile_compressing;
			}
			catch (Exception ex)
			{
				ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
				return;
			}
			_device.CheckAlive = false;
			// 3 minutes is 180000 ms, covering the compressing phase before the first progress
			// callback arrives.
			ZalmetroTimer.Watch(this, (int)TimeSpan.FromMinutes(3).TotalMilliseconds);
			((IHermesDevice)_device.IDevice).BeginInvoke(new DownloadAction(StartDownloadInvoke));
		}

		public static bool LogCompressionPossible(DeviceHermes dev)
		{
			return new Version(dev.IsEmulation ? dev.EmulationVersion : dev.Version) > new Version(1, 7, 0, 7);
		}

		private void LogDownloadProgress(object callbackArg, int progress)
		{
			// The first progress callback while compressing switches the status to downloading, so
			// the second check also passes in that same call and records the progress.
			if (_device.Status == Device.Stati.logfile_compressing)
			{
				LibManager.EldaTorInstance.SendActionStartedByDeviceEvent(_device, true, false, ShutDownAction.Prevent);
				try
				{
					_device.StatusAdditionalInfo = String.Empty;
					_device.Status = Device.Stati.logfile_downloading;
				}
				catch (Exception ex)
				{
					ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
					return;
				}
			}

			if (_device.Status == Device.Stati.logfile_downloading)
			{
				ZalmetroLog.WriteLine(_device + " ************* PERCENT: " + progress);
				_device.Progress = progress;
				// At 100 the watchdog is not re-armed, and LogDownloadFinished stops it.
				if (progress != 100)
					ZalmetroTimer.Watch(this, (int)logDownloadProgressTimeout.TotalMilliseconds);
			}
		}

		private void LogDownloadFinished(object callbackArg)
		{
			// The watchdog is stopped before the status request, which arms its own timer.
			ZalmetroTimer.StopWatching(this);
			finito();
		}

		private void statusDownloader_StatusDownloadFinished(object sender, EldaTorActionEventArgs e)
		{
			
			// The status downloader's own result in e is not consulted, so Error stays unless the
			// zip step succeeds.
			EldaTorActionResult result = EldaTorActionResult.Error;
			// If the output directory is gone, for example after an abort deleted it, nothing is
			// written and Done is not raised.
			if (Directory.Exists(_outDir))
			{
				string statusFile = Path.Combine(_outDir, "status.txt");
				StreamWriter statusFileWriter = new StreamWriter(statusFile);
				foreach (KeyValuePair<string, string> kv in statusDownloader.Status)
					statusFileWriter.WriteLine(kv.Key + "=" + kv.Value);
				statusFileWriter.Close();
				statusDownloader = null;

				try
				{ 	
					// Opens the downloaded archive. An empty archive leaves the result as Error,
					// and a ZipException is logged with Error kept.
					using (ZipFile zf = new ZipFile(Path.Combine(_outDir, _zipFileName)))
					{
						if (zf.Count > 0)
						{
							zf.BeginUpdate();
							zf.Add(statusFile, Path.GetFileName(statusFile));
							zf.CommitUpdate();
							zf.Close();
							result = EldaTorActionResult.Okay;
						}
					}
				}
				catch (ZipException zex)
				{
					ZalmetroLog.log(ZalmetroLog.LogType.FileIO, "Log-Files archive broken: " + zex.ToString());
				}
				
				// status.txt is removed whether or not it made it into the zip.
				File.Delete(statusFile);
				_device.CheckAlive = true;
				if (Done != null)
					Done(this, new EldaTorActionEventArgs(result));
			}
		}

		#region IZalmetroTimerUser

		public void ZalmetroTimerElapsed(int callbackArg)
		{
			watchdog_Elapsed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Timeout path: it cancels on the device context, which also deletes the output directory,
		/// and reports Timeout.
		/// </summary>
		private void watchdog_Elapsed(object sender, EventArgs e)
		{
			((IHermesDevice)_device.IDevice).BeginInvoke(new DownloadAction(AbortDownloadInvoke));
			_device.CheckAlive = true;
			if (Done != null)
				Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Timeout));
		}

		private void finito()
		{

			// A fresh StatusDownloader is used for each finished download.
			statusDownloader = new StatusDownloader(_device);
			statusDownloader.StatusDownloadFinished += new EldaTorActionEventHandler(statusDownloader_StatusDownloadFinished);
			statusDownloader.start();
		}
		#endregion


		#region private methods - set in thread context
		/// <summary>
		/// Runs in the device invoke context and deletes the output directory along with everything
		/// downloaded so far.
		/// </summary>
		private void AbortDownloadInvoke()
		{
			((ISol)_device.IDevice).FileIO.AbortDownloadLogs();
			if (Directory.Exists(_outDir))
				Directory.Delete(_outDir, true);
			((IHermesDevice)_device.IDevice).EndInvoke(null);
		}

		/// <summary>
		/// Writes to outDir/logfile.zip, and its callbacks LogDownloadFinished and
		/// LogDownloadProgress drive the remaining steps.
		/// </summary>
		private void StartDownloadInvoke()
		{
			((ISol)_device.IDevice).FileIO.DownloadLogs(Path.Combine(_outDir, _zipFileName), LogDownloadFinished, null, LogDownloadProgress, null);
			((IHermesDevice)_device.IDevice).EndInvoke(null);
		}

		#endregion
	}
}
