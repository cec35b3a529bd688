using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Utils;
using AlroVo;
using System;

namespace EldaTor.States.Leo2
{
    /// <summary>
    /// Base for Leo2 states: logs telegrams, handles power off and on, and clears pending firmware
    /// once an update has finished.
    /// </summary>
    abstract class Leo2SCState : Leo2State
    {
        protected Device _eldaTorDevice;

        public Leo2SCState(Device dev)
        {
            ZalmetroLog.WriteLine("LeoSCState constructor");
            _eldaTorDevice = dev;
            this.Load += onLoad;
            this.ReceivedTelegramType0 += onReceivedTelegramType0;
        }

        private void onReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            // ACK and NAK are left out of the log to keep routine traffic out of it.
            if (e.Telegram.Instruction != Type0_Instruction.NAK_INSTR && e.Telegram.Instruction != Type0_Instruction.ACK_INSTR)
            {
                ZalmetroLog.WriteLine("From Leo2: " + e.Telegram.Instruction + " rawdata:" + ZalmetroLog.ByteArrayToString(e.Telegram.Data.RawData));
            }

            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_OFF_INSTR)
            {
                // A null device is reported through the library instance, so the power off is
                // still seen.
                if (_eldaTorDevice != null)
                    _eldaTorDevice.fireDeviceDisappearedEvent();
                else
                    LibManager.EldaTorInstance.fireDeviceDisappearedEvent(null);
            }

            // Without a device there is nothing to report as appeared.
            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR && _eldaTorDevice != null)
            {
                if (_eldaTorDevice.firmwareVersionsPending != null && _eldaTorDevice.firmwareVersionsPending.Count > 0)
                {
                    // firmware has been updated, so remove pending versions
                    if (e.Telegram.Data.RawDataLength > 3)
                    {
                        _eldaTorDevice.firmwareVersionsPending.Clear();
                        _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                    }
                }
                _eldaTorDevice.fireDeviceAppearedEvent();
            }

            try
            {
                handleReceivedTelegramType0(sender, e);
            }
            catch (IndexOutOfRangeException)
            {
                ZalmetroLog.WriteLine("Seems there was a shortened telegram: " + e.Telegram);
            }
        }

        private void onLoad(object sender, System.EventArgs e)
        {
            On_Load(sender, e);
        }

        protected abstract void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e);
        protected abstract void On_Load(object sender, EventArgs e);
    }
}
