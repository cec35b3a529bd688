using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// A DON Device.
	/// </summary>
    internal interface IDon : IClassicDevice
	{
		/// <summary>
		/// Get the command sequences for a DON.
		/// </summary>
		IDonCommands Commands { get; }
	}
}
