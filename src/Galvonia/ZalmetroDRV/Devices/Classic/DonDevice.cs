/*
 * Represents a Don classic device that decodes power-on telegrams into PowerOnData, exposes its
 * commands as IDonCommands and reports Rubicon emulation from the decoded power-on data.
 */
using System.Xml.Serialization;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Classic.Commands;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    internal class DonDevice : ClassicDeviceImpl, IDon, IRubiconEmulable
    {
        public DonDevice(int serialNumber,                
                            IOMCommOut output, IOMCommIn input,
                            ITelegramType0 powerOnTele)
            : base(GALVONIADeviceType.DON, serialNumber, output, input, powerOnTele)
        {
        }

        /// <summary>
        /// Called from the base constructor when a power-on telegram is passed, and again for each
        /// incoming power-on or printer-status telegram; the base version check runs first, then
        /// PowerOnData is replaced.
        /// </summary>
        protected override void DecodePowerOnTele(ITelegramType0 powerOnTele)
        {
            base.DecodePowerOnTele(powerOnTele);
            PowerOnData = new PowerOnInstruction(powerOnTele);
        }

        #region IDon Members

        public IDonCommands Commands { get { return (IDonCommands)CommandsInterface; } }

        #endregion // IDon Member

        #region IRubiconEmulable Members

        bool IRubiconEmulable.IsEmulation
        {
            get { return this.PowerOnData.IsEmulation; }
        }

        #endregion
    }
}
