using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Utils;

namespace EldaTor.States.Max
{
	/// <summary>
	/// Base for MAX screens: wires Load and telegram events to the virtual On_Load and
	/// handleReceivedTelegramType0 that subclasses override.
	/// </summary>
	internal class MaxSCState : MaxState
    {
        #region Data
        protected Device _eldaTorDevice;




        #endregion

        #region Creator
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">assigned device object</param>
        public MaxSCState(Device dev)
        {
            AlroVo.ZalmetroLog.WriteLine("MaxSCState constructor");
            _eldaTorDevice = dev;

            // attach event handlers
            this.Load += new System.EventHandler(this.onLoad);
            this.ReceivedTelegramType0 += new ReceivedTelegramType0EventHandler(this.onReceivedTelegramType0);
        }
        #endregion

        #region Private Event-Handler
        protected virtual void handleReceivedTelegramType0(
            object sender,
            ReceivedTelegramType0EventArgs e)
        {
        }


        protected virtual void On_Load(object sender, System.EventArgs e)
        {
        }


        private void onReceivedTelegramType0(
            object sender,
            ReceivedTelegramType0EventArgs e)
        {

            // ACK and NAK are not logged, to keep the log readable.
            if (e.Telegram.Instruction != Type0_Instruction.NAK_INSTR
                    && e.Telegram.Instruction != Type0_Instruction.ACK_INSTR)
            {
                AlroVo.ZalmetroLog.WriteLine(
                    "From Max: " + e.Telegram.Instruction + " rawdata:" + AlroVo.ZalmetroLog.ByteArrayToString(e.Telegram.Data.RawData));
            }


            // If power off received notify SC, otherwise everything would hang.
            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_OFF_INSTR)
            {
                // Power-off is forwarded before the subclass handler so listeners learn the device
                // is gone even if the screen ignores it.
                if (_eldaTorDevice != null)
                    _eldaTorDevice.fireDeviceDisappearedEvent();
            }
            else if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR && _eldaTorDevice != null)
            {
                // check if powercycle happend during firmware upgrade

                if (_eldaTorDevice.firmwareVersionsPending != null
                    && _eldaTorDevice.firmwareVersionsPending.Count > 0
                    && e.Telegram.Data.RawDataLength > 3) // distinguish between powercycle and powerup telegram
                {
                    // We don't want to upgrade automatically, so drop the pending versions
                    _eldaTorDevice.firmwareVersionsPending.Clear();
                    // A power cycle with pending firmware versions resets the device to normal
                    // instead of resuming the upgrade.
                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                }

                _eldaTorDevice.fireDeviceAppearedEvent();
            }

            try
            {
                // Subclasses index RawData directly; a short telegram is logged here instead of
                // crashing the event loop.
                handleReceivedTelegramType0(sender, e);
            }
            catch (System.IndexOutOfRangeException)
            {
                AlroVo.ZalmetroLog.WriteLine("Seems there was a shortened telegram: " + e.Telegram);
            }


        }

        private void onLoad(object sender, System.EventArgs e)
        {
            On_Load(sender, e);
        }
        #endregion
    }
}
