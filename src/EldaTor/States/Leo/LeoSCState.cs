using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Utils;
using AlroVo;
using System;

namespace EldaTor.States.Leo
{
    /// <summary>
    /// Base for Leo states: reports power off and power on to the device object before the concrete
    /// state handles the telegram.
    /// </summary>
    abstract class LeoSCState : GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.LeoState
    {
        protected Device _eldaTorDevice;

        public LeoSCState(Device dev)
        {
            ZalmetroLog.WriteLine("LeoSCState constructor");
            _eldaTorDevice = dev;
            this.Load += onLoad;
            this.ReceivedTelegramType0 += onReceivedTelegramType0;
        }

        private void onReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            // Power events are raised before the concrete handler runs, so they are reported even
            // if that handler fails.
            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_OFF_INSTR)
            {
                _eldaTorDevice.fireDeviceDisappearedEvent();
            }
            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
            {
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

        public abstract void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e);
        public abstract void On_Load(object sender, EventArgs e);
    }
}
