using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;

namespace EldaTor.States.Max
{
	/// <summary>
	/// First state after reset; it waits for the power-on telegram or a firmware-upgrade request.
	/// </summary>
	class MaxPowerOn : MaxSCState
	{        
		
		protected override void On_Load(object sender, EventArgs e)
		{
		}

        Menu _menu = new Menu(); 

        private EldaTor _caller = LibManager.EldaTorInstance;
        
        public MaxPowerOn(Device dev) : base(dev)
        {
            // The device is reset when the state is built, so the next power-on telegram starts
            // from a known state.
            dev.reset();                                 
        }

		protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
			if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
			{
                AlroVo.ZalmetroLog.WriteLine("GALVONIA_POWER_ON_INSTR");

                if (e.Telegram.Data.RawData.Length < 1) return;
                
                // A power-on telegram whose first byte is 0x80 is ignored and no state change
                // follows.
                if (e.Telegram.Data.RawData[0] == 0x80) 
                    return;                
                
                Commands.EnablePowerOff();

                if (e.Telegram.Data.RawData.Length >= 3)
                {
                    // Bit 0x08 of byte 2 flags Bluetooth. It must be set before MaxHome is shown,
                    // because the menu reads it.
                    _eldaTorDevice.HasBluetooth = (e.Telegram.Data.RawData[2] & 0x8) != 0;                    
                }                

                IRubiconEmulable rubEmul = _eldaTorDevice.IDevice as IRubiconEmulable;
                GALVONIA.State.GenericStateMachine.IStateContext context = Context;   // kept: this state leaves it for home

                if (rubEmul != null && rubEmul.IsEmulation == true)
                {
                    MaxGetIpAddress iOMState = new MaxGetIpAddress(_eldaTorDevice);
                    iOMState.Execute(this);
                }
                else
                {
                    if (e.Telegram.Data.RawData.Length >= 2)
                    {
                        // This is major dot two-digit minor, so bytes 3 and 7 give "3.07".
                        _eldaTorDevice.Version = Convert.ToString(e.Telegram.Data.RawData[0]) + "." + e.Telegram.Data.RawData[1].ToString("D2");
                        _caller.fireDeviceUpdatedEvent(_eldaTorDevice);
                    }
                    MaxHome iOMState = new MaxHome(_eldaTorDevice);
                    iOMState.Execute(this);
                }

                // In downloader mode the menu-card state is entered after the home or IP state was
                // already executed.
                if (LibManager.EldaTorInstance.MCDownloaderMode)
                {
                    MaxMenuCard nextState = new MaxMenuCard(_eldaTorDevice);
                    IOMState state = nextState;
                    context.ExecuteTransition(state);
                }
                else
                {
                }
			}
            else if (e.Telegram.Instruction == Type0_Instruction.OM_STATUS_INSTR && e.Telegram.Data.RawData.Length > 0)
            {
                AlroVo.ZalmetroLog.WriteLine("Max OM_STATUS_INSTR -> Start FW-Upgrade");
                // Only a status byte of 0xFF starts an upgrade, and only if the helper accepts the
                // request.
                if (e.Telegram.Data.RawData[0] == 0xFF)
                {
                    MaxFWUpgrade fwState = new MaxFWUpgrade(_eldaTorDevice);
                    if (fwState.InitUpgrade(e))
                        fwState.Execute(this);
                }
            }
        }
	}
}
