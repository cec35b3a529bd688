/*
 * A base class for Don screen states wires the Load and type-0 telegram events to abstract hooks
 * that subclasses implement. Before passing a telegram to the subclass, it handles the power
 * telegrams shared by all screens. Power-off reports the device as disappeared. Power-on may clear
 * pending firmware versions and reset the status, then reports the device as appeared. An
 * IndexOutOfRangeException from a subclass handler is logged as a shortened telegram instead of
 * being passed on.
 */
using System;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Utils;

namespace EldaTor.States.Don
{
	abstract class DonSCState : DonState
	{
		protected Device _eldaTorDevice;

		protected abstract void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e);
		protected abstract void On_Load(object sender, EventArgs e);

		public DonSCState(Device dev)
		{
			AlroVo.ZalmetroLog.WriteLine("DonSCState constructor");
			_eldaTorDevice = dev;

			Load += new EventHandler(onLoad);
			ReceivedTelegramType0 += new ReceivedTelegramType0EventHandler(onReceivedTelegramType0);
		}

		void onReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
			if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_OFF_INSTR)
			{
				// With no device known, the disappearance is reported through the library instance
				// with null.
				if (_eldaTorDevice != null)
					_eldaTorDevice.fireDeviceDisappearedEvent();
				else
					LibManager.EldaTorInstance.fireDeviceDisappearedEvent(null);
			}

            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR && _eldaTorDevice != null)
            {
                // Only when firmware versions are pending and the telegram has more than 3 data
                // bytes is the pending list cleared and the status set back to normal.
                if (_eldaTorDevice.firmwareVersionsPending != null && _eldaTorDevice.firmwareVersionsPending.Count > 0 && e.Telegram.Data.RawDataLength > 3)
                {
                    _eldaTorDevice.firmwareVersionsPending.Clear();
                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                }

                _eldaTorDevice.fireDeviceAppearedEvent();
            }


			// The subclass handler runs for every telegram, including power telegrams already
			// handled above.
			try
			{
				handleReceivedTelegramType0(sender, e);
			}
			catch(IndexOutOfRangeException)
			{
				AlroVo.ZalmetroLog.WriteLine("Seems there was a shortened telegram: " + e.Telegram);
			}

		}

		void onLoad(object sender, EventArgs e)
		{
			On_Load(sender, e);
		}
	}
}
