/*
 * Signature for handlers told that data was received, carrying plain EventArgs.
 */
using System;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    internal delegate void ReceivedDataEventHandler(object sender, EventArgs e);
}
