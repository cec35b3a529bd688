/*
 * Hermes diagnostics service: Ping takes a byte list, and replies are reported through
 * EchoReplyReceived.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Diagnostics
{
    internal interface IDiagnostics : IHermesService, IDisposable
    {
        event EventHandler<EchoReplyReceivedEventArgs> EchoReplyReceived;

        void Ping(IList<byte> data);
    }
}
