/*
 * Represents a LEO classic device built without a power-on telegram, so PowerOnData and Options
 * stay null until a power-on or printer-status telegram arrives through the input.
 */
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    internal class LeoDevice : ClassicDeviceImpl, ILeo
	{
		public LeoDevice(int serialNumber,                    
                            IOMCommOut output, IOMCommIn input)
            : base(GALVONIADeviceType.LEO, serialNumber, output, input, null)
		{
		}

        protected override void DecodePowerOnTele(ITelegramType0 powerOnTele)
        {
            base.DecodePowerOnTele(powerOnTele);
            // Each decoded telegram replaces the previous power-on data.
            PowerOnData = new GALVONIA.ZalmetroDRV.Devices.Classic.Commands.PowerOnInstruction(powerOnTele);
        }

		#region ILeo Members

		public ILeoCommands Commands { get { return (ILeoCommands)CommandsInterface; } }

		#endregion // ILeo Member
	}
}
