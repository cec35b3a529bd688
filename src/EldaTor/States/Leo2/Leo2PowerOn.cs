using System;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
namespace EldaTor.States.Leo2
{
	/// <summary>
	/// Represents the State of Leo2 after powered-on.
	/// </summary>
	internal class Leo2PowerOn : Leo2SCState
	{
		private Menu _menu = new Menu();
		private EldaTor _caller = LibManager.EldaTorInstance;

        public Leo2PowerOn( Device dev):base( dev)
		{
			AlroVo.ZalmetroLog.WriteLine("Leo2PowerOn");
			// The device is reset when this state is built, before any power-on telegram arrives.
			dev.reset();
        }

        protected override void On_Load(object sender, EventArgs e)
        {
		}
		protected override void handleReceivedTelegramType0(object sender, GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
        {
            if ( e.Telegram.Instruction ==
				GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.GALVONIA_POWER_ON_INSTR)
            {
	            AlroVo.ZalmetroLog.WriteLine("GALVONIA_POWER_ON_INSTR");
				if (e.Telegram.Data.RawData.Length < 1)
	        		return;

				// 0x80 in byte 0 is a belt printer power-on. No menu is shown and the device is
				// left to power down.
				if (e.Telegram.Data.RawData[0] == 0x80)
				{
					// Powered-on by belt printer: the device shuts down itself.
				}
				else
				{
		        	Commands.EnablePowerOff();
		        	// Length checks let short telegrams still reach the home menu without the flag
		        	// or version.
		        	if (e.Telegram.Data.RawData.Length >= 3)
		        	{
			        	// get bluetooth flag
			        	_eldaTorDevice.HasBluetooth = ((e.Telegram.Data.RawData[2] & 8) != 0);
		        	}
		        	if (e.Telegram.Data.RawData.Length >= 2)
		        	{
			        	// major.minor version
			        	_eldaTorDevice.Version = 
			        		Convert.ToString(e.Telegram.Data.RawData[0]) + "." +
			        		e.Telegram.Data.RawData[1].ToString("D2");
			        	_caller.fireDeviceUpdatedEvent( _eldaTorDevice);
		        	}

		        	// changing state from Leo2PowerOn -> Leo2Home
		        	Leo2Home state = new Leo2Home(_eldaTorDevice);
		        	IOMState newstate = state;
		        	newstate.Execute(this);
				}
		    }
		    else if (    e.Telegram.Instruction ==
			             GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.OM_STATUS_INSTR && 
			             e.Telegram.Data.RawData.Length >0)
		    {
			    AlroVo.ZalmetroLog.WriteLine("Leo2 OM_STATUS_INSTR -> Start FW-Upgrade");
			    // Start Update
			    if (e.Telegram.Data.RawData[0] == 0xFF)
			    {
			        Leo2FWUpgrade state = new Leo2FWUpgrade(_eldaTorDevice);
			        if (state.InitUpgrade(e))
			            state.Execute(this);
                }
            }
        }
    }
}
