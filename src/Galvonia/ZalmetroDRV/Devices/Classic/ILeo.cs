using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    /// <summary>
    /// A LEO Device.
    /// </summary>
    internal interface ILeo : IClassicDevice
    {
        /// <summary>
        /// Get the command sequences for a LEO.
        /// </summary>
        ILeoCommands Commands { get; }
    }
}
