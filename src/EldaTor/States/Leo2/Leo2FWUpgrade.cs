using System;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Leo2
{
    /// <summary>
    /// Represents the State of Leo2 during a firmware upgrade.
    /// </summary>
    internal class Leo2FWUpgrade : Leo2SCState
    {
        private ClassicFirmwareUpgradeHelper _upgradeHelper = new ClassicFirmwareUpgradeHelper();

        public Leo2FWUpgrade(Device dev)
            : base(dev)
        {
        }

        protected override void handleReceivedTelegramType0(object sender, GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
        {
           _upgradeHelper.HandleReceivedTelegramType0(sender, e);
        }

        protected override void On_Load(object sender, EventArgs e)
        {
            // All upgrade logic is delegated to the helper, which receives the telegrams.
            _upgradeHelper.StartUpgrade(Commands);
        }

        /// <summary>
        /// Returns false when the helper refuses the upgrade; the caller then does not enter this
        /// state.
        /// </summary>
        internal bool InitUpgrade(GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
        {
            // Firmware files are looked up in the LEO_2 subfolder of the firmware path.
            return _upgradeHelper.InitUpgrade(e, _eldaTorDevice, EldaTor.getFirmwarePath() + "/LEO_2/");
        }
    }
}
