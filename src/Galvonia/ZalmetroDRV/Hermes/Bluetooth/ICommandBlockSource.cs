/*
 * Supplies a list of Hermes command blocks.
 */
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    internal interface ICommandBlockSource
    {
        IList<Commands.ICommandBlock> CommandBlocks { get; }

    }
}
