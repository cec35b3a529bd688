/*
 * Represents a classic terminal device, built with the generic classic base, and exposes its
 * command set by casting the base command interface to the terminal-specific type.
 */
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// Interface to a Zalmetro 3000 Terminal (OMT)
	/// </summary>
	internal class OmtDevice : ClassicDeviceImpl, IOmt
	{
        public OmtDevice(int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(GALVONIADeviceType.OMT, serialNumber, output, input, null)
        {
        }

		public IOmtCommands Commands { get { return (IOmtCommands)CommandsInterface; } }
	}
}
