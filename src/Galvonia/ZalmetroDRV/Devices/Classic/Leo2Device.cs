/*
 * Represents a LEO_2 classic device where power-on and printer-status telegrams refresh
 * PowerOnData, which in turn feeds Options, and whose commands are typed as ILeo2Commands.
 */
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    internal class Leo2Device : ClassicDeviceImpl, ILeo2
    {
        public Leo2Device(int serialNumber,                
                            IOMCommOut output, IOMCommIn input,
                            ITelegramType0 powerOnTele)
            : base(GALVONIADeviceType.LEO_2, serialNumber, output, input, powerOnTele)
        {
        }

        protected override void DecodePowerOnTele(ITelegramType0 powerOnTele)
        {
            base.DecodePowerOnTele(powerOnTele);
            PowerOnData = new GALVONIA.ZalmetroDRV.Devices.Classic.Commands.PowerOnInstruction(powerOnTele);
        }

        #region ILeo2 Members

        /// <summary>
        /// The cast throws InvalidCastException if the object behind CommandsInterface does not
        /// implement ILeo2Commands.
        /// </summary>
        public ILeo2Commands Commands { get { return (ILeo2Commands)CommandsInterface; } }

        #endregion // ILeo2 Member
    }
}
