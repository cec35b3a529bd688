using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences
{
    /// <summary>
    /// The commands for a device: built commands are collected in CommandList until the device
    /// transmits them.
    /// </summary>
    public interface ICommands
    {
        ICommandList CommandList { get; set; }

        /// <summary>
        /// Adds a command with the given bytes as they are.
        /// </summary>
        ICommand SendSequence(byte[] sequence);
    }
}
