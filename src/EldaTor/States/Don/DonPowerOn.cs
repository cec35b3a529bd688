using System;
using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Don
{
    /// <summary>
    /// Summary description for DonPowerOn.
    /// </summary>
    internal class DonPowerOn : DonSCState
    {
        private Menu _menu = new Menu();
        private EldaTor _caller = LibManager.EldaTorInstance;

        public DonPowerOn(Device dev) : base(dev)
        {
            ZalmetroLog.WriteLine("DonPowerOn");
            // Resets the device at construction, before any power-on telegram is handled.
            dev.reset();
        }

        override protected void On_Load(object sender, EventArgs e)
        {

        }

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
            {
                ZalmetroLog.WriteLine("GALVONIA_POWER_ON_INSTR");
					
                // Empty payload: only status was sent, so nothing is done. A first byte of 0x80
                // (menu card) is also left alone.
                if(e.Telegram.Data.RawData.Length < 1) //version not transmitted, only status
                {
                }
                else if (e.Telegram.Data.RawData[0] == 0x80) //Menu Card
                {
                }
                else
                {
                    Commands.EnablePowerOff();
                    IRubiconEmulable rubi = _eldaTorDevice.IDevice as IRubiconEmulable;
                    GALVONIA.State.GenericStateMachine.IStateContext context = Context;   // kept: this state leaves it for home
                    if (rubi != null && rubi.IsEmulation)
                    {
                        IOMState state = new DonGetIpAddress(_eldaTorDevice);
                        state.Execute(this);
                    }
                    else
                    {
                        // The version is built from two bytes, the minor one padded to two digits;
                        // e.g. 3 and 5 give "3.05".
                        if (e.Telegram.Data.RawData.Length >= 2)
                        {
                            _eldaTorDevice.Version = Convert.ToString(e.Telegram.Data.RawData[0]) + "." 
                                + e.Telegram.Data.RawData[1].ToString("D2");
                            _caller.fireDeviceUpdatedEvent(_eldaTorDevice);
                        }
						
                        IOMState state1 = new DonHome(_eldaTorDevice);
                        state1.Execute(this);
                    }

                    // This runs after the Home or GetIpAddress transition, so in downloader mode
                    // DonMenuCard replaces the state just entered.
                    if (LibManager.EldaTorInstance.MCDownloaderMode == true)
                    {
                        IOMState state2 = new DonMenuCard(_eldaTorDevice);
                        context.ExecuteTransition(state2);
                    }
                }
            }
            else if (e.Telegram.Instruction == Type0_Instruction.OM_STATUS_INSTR
                    &&
                    e.Telegram.Data.RawData.Length > 0)
            {
                ZalmetroLog.WriteLine("Don OM_STATUS_INSTR -> Start FW-Upgrade");

                // A status byte of 0xFF starts the firmware upgrade; the state is only entered if
                // InitUpgrade succeeds.
                if (e.Telegram.Data.RawData[0] == 0xFF)
                {
                    DonFWUpgrade don_FW_state = new DonFWUpgrade(_eldaTorDevice);
                    if (don_FW_state.InitUpgrade(e))
                        don_FW_state.Execute(this);
                }
            }
        }
    }
}
