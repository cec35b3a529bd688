/*
 * Represents a MAX classic device that decodes power-on telegrams into PowerOnData, types its
 * commands as IMaxCommands and answers the Rubicon emulation query from that data.
 */
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Devices.Classic.Commands;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	internal class MaxDevice : ClassicDeviceImpl, IMax, IRubiconEmulable
	{
		public MaxDevice(int serialNumber,                
                            IOMCommOut output, IOMCommIn input,
                            ITelegramType0 powerOnTele)
            : base(GALVONIADeviceType.MAX, serialNumber, output, input, powerOnTele)
		{
		}

        protected override void DecodePowerOnTele(ITelegramType0 powerOnTele)
        {
            base.DecodePowerOnTele(powerOnTele);
            PowerOnData = new PowerOnInstruction(powerOnTele);
        }

        #region IMax Members
        public IMaxCommands Commands { get { return (IMaxCommands)CommandsInterface; } }

        #endregion // IMax Member

        #region IRubiconEmulable Members

        /// <summary>
        /// Explicit implementation, so it is reachable only through IRubiconEmulable; it reads the
        /// most recently decoded power-on data, first set from the constructor's telegram when one
        /// is given.
        /// </summary>
        bool IRubiconEmulable.IsEmulation
        {
            get { return this.PowerOnData.IsEmulation; }
        }
        #endregion
    }
}
