/*
 * Uploads one or more local files to a device on a thread-pool thread, and after each upload asks
 * the device to install that file as firmware, menucard or beltprinter image, depending on the
 * upgrade type. The constructor sums all file sizes so that progress can span every file. Start
 * queues the work, which sets the device status, opens a RubiconChannel, builds the API model and
 * loops over the files. An upload failure fires the upload-failed event and stops the run without
 * a finished event. Otherwise FileUploadFinishedEvent reports the last install response.
 * AbortTransfer sets a flag that the loop checks and stops the send in progress.
 */
using System;
using System.IO;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;
using Com.Fenvivia.Danube.Systemcenteragent.Protobuf;
using System.Net;
using System.Threading;

namespace EldaTor.Rubicon
{
	internal class RubiconUpgrader : IFWUpgrader
	{
		private IPAddress _ipAddress;
		private string[] _sourceFiles = null; 
		private string[] _destPaths = null;
		private long _totalUploadSize = 0;
		private IRubiconEmulable _emulable;
		private Device _device;
		private RubiconUpgradeType _upgradeType;
		private RubiconApiModel _model;
		private bool _cancellation = false;

		/// <summary>
		/// Shared setup for both public constructors: it takes the address and device wrapper, and
		/// casts IDevice to IRubiconEmulable, which throws if the device does not implement it.
		/// </summary>
		private RubiconUpgrader (DeviceHandheld device)
		{
			_ipAddress = device.IPAddress;
			_emulable = (IRubiconEmulable)device.IDevice;
			_device = device;
		}

		public RubiconUpgrader(DeviceHandheld device, string[] sourcePaths, string[] destPaths, RubiconUpgradeType upgradeType)
			:this(device)
		{
			_sourceFiles = sourcePaths;
			_destPaths = destPaths;
			_upgradeType = upgradeType;

			// Sums the file lengths so progress can span every file. For example, files of 300 and
			// 700 bytes give a total of 1000. At the first file that cannot be opened, the
			// upload-failed event fires and summing stops, so the total covers only the earlier
			// files.
			for(int i = 0; i < _sourceFiles.Length; i++) 
			{
				try 
				{
					Stream s = File.OpenRead(_sourceFiles[i]);
					_totalUploadSize += s.Length;
					s.Close();
				}
				catch(Exception exc) 
				{
					LibManager.EldaTorInstance.FireUploadFileFailedEvent(_device, _sourceFiles[i], exc.Message);
					return;
				}
			}
		}

		/// <summary>
		/// Single-file form: it wraps the source and destination in one-element arrays and reuses
		/// the multi-file constructor.
		/// </summary>
		public RubiconUpgrader(DeviceHandheld device, string sourcePath, string destPath, RubiconUpgradeType upgradeType)
			:this(device, new string[] { sourcePath }, new string[] { destPath }, upgradeType)
		{
		}

		#region IFWUpgrader implementation

		private void ShowProgress(int progress)
		{
			_device.Progress = progress;
		}

		public void Start ()
		{
			// Returns at once. The upgrade type travels as the pool work item's state and is
			// unboxed in Start(object).
			ThreadPool.QueueUserWorkItem(Start, _upgradeType);
		}

		/// <summary>
		/// Menucard and BeltprinterImages have their own statuses, and every other value, including
		/// Firmware, maps to FW_updating.
		/// </summary>
		private static Device.Stati UpgradeTypeToDeviceStatus(RubiconUpgradeType upgradeType)
		{
			switch (upgradeType)
			{
				case RubiconUpgradeType.Menucard:
					return Device.Stati.bly_updating;
				case RubiconUpgradeType.BeltprinterImages:
					return Device.Stati.beltprinterimages;
				default:
					return Device.Stati.FW_updating;
			}
		}

		private void Start(object state)
		{
			// Resets the flag so that an earlier abort does not stop a new run at once.
			_cancellation = false;

			RubiconUpgradeType upgradeType = (RubiconUpgradeType) state;

			_device.Status = UpgradeTypeToDeviceStatus(upgradeType);

			try
			{
				// Disposing the channel closes the TCP connection when the loop ends, returns
				// early or throws.
				using (RubiconChannel channel = new RubiconChannel(_ipAddress))
				{

					_model = new RubiconApiModel(channel);
					GetDeviceInfoResponse deviceInfo = _model.GetDeviceInfo();

					Result lastResponse = null;
					long bytesSent = 0;

					for(int i = 0; i < _sourceFiles.Length && !_cancellation; i++) 
					{
						try 
						{
							using (FileStream stream = File.OpenRead(_sourceFiles[i]))
							{
								SendFileResponse uploadResult = null;
								// With a known total, each file is sent with the overall total and
								// the bytes sent before it. For example, the second file of a 300
								// and 700 byte pair goes out with total 1000 and offset 300.
								if(_totalUploadSize > 0)
								{
									uploadResult = _model.SendFile(stream, _destPaths[i], ShowProgress, _totalUploadSize, bytesSent);
									bytesSent += stream.Length;
								}
								else
								{
									// A zero total, from empty files or a sum that stopped early,
									// falls back to the per-file progress overload.
									uploadResult = _model.SendFile(stream, _destPaths[i], ShowProgress);
								}

								if(uploadResult.Result.Error) 
								{
									LibManager.EldaTorInstance.FireUploadFileFailedEvent(_device, _sourceFiles[i], uploadResult.Result.ErrorText);
									return;
								}
							}
						}
						catch(Exception exc) 
						{
							LibManager.EldaTorInstance.FireUploadFileFailedEvent(_device, _sourceFiles[i], exc.Message);
							return;
						}
						if(_cancellation)
							return; // quit without sending anything because the download has been aborted


						// Beltprinter images are installed with the file's 1-based position (i+1)
						// in the list. Any upgrade type not listed here leaves lastResponse
						// unchanged.
						switch(upgradeType) 
						{
							case RubiconUpgradeType.Firmware:
								lastResponse = _model.InstallFirmware(_destPaths[i]).Result;
								break;
							case RubiconUpgradeType.Menucard:
								lastResponse = _model.SetMenucard(_destPaths[i]).Result;
								break;
							case RubiconUpgradeType.BeltprinterImages:
								lastResponse = _model.SetBeltprinterImage(_destPaths[i], i+1).Result;
								break;
						}

						// The first failed install ends the loop, so the remaining files are not
						// uploaded.
						if(lastResponse.Error) 
						{
							break;	
						}
					}
							
					// The finished event reflects only the last install response, not every file.
					if(!lastResponse.Error)
						DoFileUploadFinishedEvent(new EldaTorActionEventArgs(EldaTorActionResult.Okay));
					else
						DoFileUploadFinishedEvent(new EldaTorActionEventArgs(EldaTorActionResult.Error, lastResponse.ErrorText));

				}
			}
			catch (Exception ex)
			{
				// Exceptions from connecting, from the device info request or from install
				// commands all end up here as a finished event with an error result.
				DoFileUploadFinishedEvent(new EldaTorActionEventArgs(EldaTorActionResult.Error, ex.Message));
			}
		}
		
		/// <summary>
		/// Raised on the pool thread when the run completes, but on the caller's thread when
		/// AbortTransfer calls it.
		/// </summary>
		private void DoFileUploadFinishedEvent(EldaTorActionEventArgs args)
		{
			if(FileUploadFinishedEvent != null)
			{
				FileUploadFinishedEvent(this, args);
			}
		}

		public event EldaTorActionEventHandler FileUploadFinishedEvent;

		#endregion


		#region IFWUpgrader implementation

		public Device Device
		{
			get 
			{
				return _device;
			}
		}

		#endregion

		#region IFWUpgrader implementation

		/// <summary>
		/// Does nothing before the worker has created the model. After that it raises Okay right
		/// away, while the worker notices the flag at its next check.
		/// </summary>
		public void AbortTransfer ()
		{
			if(_model != null) {
				_cancellation = true;
				_model.AbortSendFile();
				DoFileUploadFinishedEvent(new EldaTorActionEventArgs(EldaTorActionResult.Okay));
			}
		}

		#endregion
	}
}
