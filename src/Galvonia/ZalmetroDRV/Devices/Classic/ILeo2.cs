using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// A LEO 2 Device.
	/// </summary>
    internal interface ILeo2 : IClassicDevice
	{
		/// <summary>
		/// Get the command sequences for a LEO2.
		/// </summary>
		ILeo2Commands Commands { get; }
	}
}
