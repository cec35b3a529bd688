using System;
using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Don
{
    /// <summary>
    /// Summary description for DonMenuCard.
    /// </summary>
    internal class DonMenuCard : DonSCState
    {
        private Menu _menu = new Menu();
		
        public DonMenuCard(Device dev) : base(dev)
        {
        }

        /// <summary>
        /// Only draws the header; no input is requested.
        /// </summary>
        override protected void On_Load(object sender, EventArgs e)
        {
            ZalmetroLog.WriteLine("DonMenuCard");

            _menu.header(Commands, "DonMenuCard");
        }

        /// <summary>
        /// Telegrams are ignored, so this state is left only from outside.
        /// </summary>
        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            return;
        }
    }
}
