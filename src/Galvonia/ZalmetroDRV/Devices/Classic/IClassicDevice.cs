using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// This interface exposes basic properties and operations of a classic GALVONIA device. A device of the 'Classic' type is any device
	/// that communicates with GM-Format only.
	/// </summary>
    internal interface IClassicDevice : IDevice, IOMCommIn
	{
        /// <summary>
        /// The typed overload sends the buffered commands with the given type-0 instruction.
        /// </summary>
        bool Transmit(Type0_Instruction instr);
		/// <summary>
		/// Stops waiting for a pending response from the device.
		/// </summary>
		void CancelResponse();
		ICommands Commands { get; }
		IDeviceOptions Options { get; }
	}
}
