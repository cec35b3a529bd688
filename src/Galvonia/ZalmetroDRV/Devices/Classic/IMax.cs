using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// A MAX Device.
	/// </summary>
    internal interface IMax : IClassicDevice
	{
		/// <summary>
		/// Get the command sequences for a MAX.
		/// </summary>
		IMaxCommands Commands { get; }
	}
}
