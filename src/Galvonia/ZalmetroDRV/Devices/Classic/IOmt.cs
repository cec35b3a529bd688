using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// A OMT Device.
	/// </summary>
    internal interface IOmt : IClassicDevice
	{
		/// <summary>
		/// Get the command sequences for a OMT.
		/// </summary>
		IOmtCommands Commands { get; }
	}
}
