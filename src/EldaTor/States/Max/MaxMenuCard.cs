using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;

namespace EldaTor.States.Max
{
    /// <summary>
    /// Shown after power-on when the library runs in menu-card downloader mode. Only a header is
    /// drawn and input is ignored.
    /// </summary>
    class MaxMenuCard : MaxSCState
    {
        private Menu _menu = new Menu();
        
        public MaxMenuCard(Device dev) : base(dev)
        {
        }

        protected override void On_Load(object sender, EventArgs e)
		{
			AlroVo.ZalmetroLog.WriteLine("MaxMenuCard");

            _menu.header(Commands, "MAX MaxMenuCard");
        }

        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            
        }

    }
}
