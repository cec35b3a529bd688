using System;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    /// <summary>
    /// Interface defining all hermes commands.
    /// </summary>
    public interface IHermes : ICommands
    {
        /// <summary>
        /// Add a command block to the current command buffer. This command block won't be treated as
        /// sensitive.
        /// </summary>
        ICommand AddCMDBlock(Int32 serviceID, Int32 targetID, ICommand data);
        /// <summary>
        /// Add a command block to the current command buffer.
        /// </summary>
        ICommand AddCMDBlock(Int32 serviceID, Int32 targetID, bool sensitive, ICommand data);
    }
}
