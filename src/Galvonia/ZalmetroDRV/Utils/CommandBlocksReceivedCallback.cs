/*
 * Callback for the command blocks that arrived from one source, given by its id.
 */
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.Utils
{
    internal delegate void CommandBlocksReceivedCallback(int sourceId, IEnumerable<RawCommandBlock> commandBlocks);
}
