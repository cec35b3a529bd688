using System;
using AlroVo;
using GALVONIA.ZalmetroDRV.Classic;

namespace EldaTor
{
	/// <summary>
	/// Tracks a printer station by when it last sent any telegram; it is never pinged.
	/// </summary>
	class DeviceRFPrinterstation : DeviceHandheld, AlroVo.IZalmetroTimerUser
	{
		private GALVONIA.ZalmetroDRV.Classic.ICommonClassicDevice _device = null;

		public DeviceRFPrinterstation(ICommonClassicDevice device)
			: base(Device.DeviceType.RF_PRINTERSTATION, device.SerialNumber, 0)
		{
			ZalmetroLog.WriteLine("DeviceRFPrinterstation(" + device.ToString() +")");
			_device = device;
			_device.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(_device_ReceivedTelegram);
			ZalmetroTimer.Watch(this, 1000);
		}

		~DeviceRFPrinterstation() {
            ZalmetroTimer.StopWatching(this);
        }

		public string LogId { get { return "RFPrinterStation "+ Serialnumber.ToString(); } }


        /// <summary>
        /// Starts at MinValue, so the first tick before any telegram already reports the device as
        /// lost.
        /// </summary>
        System.DateTime lastStatusInstruction = System.DateTime.MinValue;
        internal System.DateTime LastStatusInstruction {
            set { lastStatusInstruction = value; }
        }

		private void _device_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
		{
			lastStatusInstruction = System.DateTime.Now;
		}

		/// <summary>
		/// Checked each second; more than 25 seconds without a telegram marks the device lost, and
		/// the next telegram restores normal status.
		/// </summary>
		public void ZalmetroTimerElapsed(int callbackArg)
		{
			// A station dropped from the device list is no longer watched and lets go of its
			// device, so it can be collected. Devices equal by serial number, so the list is
			// searched for this object.
			if (!LibManager.EldaTorInstance.getDevices().Exists(d => ReferenceEquals(d, this)))
			{
				_device.ReceivedTelegram -= new EventHandler<ReceivedTelegramEventArgs>(_device_ReceivedTelegram);
				return;
			}

			System.TimeSpan duration = System.DateTime.Now - lastStatusInstruction;
			double timeDifferenzForLostDevice = duration.TotalSeconds;
			if (timeDifferenzForLostDevice > 25)
			{
				ZalmetroLog.WriteLine("LOST DEVICE: " + this.ToString());
				Status = Device.Stati.communication_error;
			}
			else
			{
				if (Status == Device.Stati.communication_error)
				{
					ZalmetroLog.WriteLine("regained device " + this.ToString());
					Status = Device.Stati.normal;
				}
			}
			// The timer is re-armed on every tick, so it keeps checking while the station is listed.
			ZalmetroTimer.Watch(this, 1000);
		}

		public override string AvailableVersion
		{
			get { return "---"; }
		}

		public override string ToString()
		{
			return Devicetype + " S/N:" + Serialnumber;
		}
	}
}
