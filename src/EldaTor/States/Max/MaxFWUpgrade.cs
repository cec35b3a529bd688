using System;
using GALVONIA.ZalmetroDRV.Utils;

namespace EldaTor.States.Max
{
    /// <summary>
    /// Firmware upgrade screen; the helper drives the whole upgrade protocol.
    /// </summary>
    class MaxFWUpgrade : MaxSCState
    {
        private ClassicFirmwareUpgradeHelper _upgradeHelper = new ClassicFirmwareUpgradeHelper();

        public MaxFWUpgrade(Device dev) : base(dev)
        {
        }

        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            _upgradeHelper.HandleReceivedTelegramType0(sender, e);
        }

        protected override void On_Load(object sender, EventArgs e)
        {
            _upgradeHelper.StartUpgrade(Commands);            
        }

        /// <summary>
        /// This must run before Execute. The caller only enters this state when it returns true,
        /// and firmware is taken from the "/MAX/" subfolder.
        /// </summary>
        internal bool InitUpgrade(ReceivedTelegramType0EventArgs e)
        {
            return _upgradeHelper.InitUpgrade(e, _eldaTorDevice, EldaTor.getFirmwarePath() + "/MAX/");
        }
    }
}
