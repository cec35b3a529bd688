using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Don
{
	/// <summary>
	/// Summary description for DonFWUpgrade.
	/// </summary>
	internal class DonFWUpgrade : DonSCState
	{
		#region members

        private ClassicFirmwareUpgradeHelper _upgradeHelper = new ClassicFirmwareUpgradeHelper();
		
		#endregion

		#region c'tor

		public DonFWUpgrade(Device dev) : base(dev)
		{
		}
		
		#endregion

		#region callbacks

		/// <summary>
		/// All telegrams go to the helper, which runs the upgrade protocol itself.
		/// </summary>
		override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
            _upgradeHelper.HandleReceivedTelegramType0(sender, e);
		}

		override protected void On_Load(object sender, System.EventArgs e)
		{
            _upgradeHelper.StartUpgrade(Commands);
		}
		
		#endregion

		#region helpers

        /// <summary>
        /// Called by DonPowerOn before Execute; the state is only entered if this returns true.
        /// Firmware comes from the "DON" subfolder.
        /// </summary>
        internal bool InitUpgrade(ReceivedTelegramType0EventArgs e)
		{
            return _upgradeHelper.InitUpgrade(e, _eldaTorDevice, EldaTor.getFirmwarePath() + "/DON/");
        }
		
		#endregion

    }
}
