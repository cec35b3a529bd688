/*
 * Sends command blocks to a receiver id, resolves that receiver's IP address, and raises Received
 * with incoming command blocks; it is disposable.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Net;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
    internal interface IHermesComm : IDisposable
    {
        void Send([NotNull] int receiverId, [NotNull] IEnumerable<RawCommandBlock> commandBlocks);
        [NotNull] IPAddress GetIPAddress([NotNull] int receiverId);

        event EventHandler<CommandBlocksReceivedEventArgs> Received;
    }
}
