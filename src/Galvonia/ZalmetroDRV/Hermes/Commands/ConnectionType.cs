using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    /// <summary>
    /// Type of connection of the SOL client.
    /// </summary>
    internal enum ConnectionType
    {
        /// <summary>
        /// Connection type is based on radio.
        /// </summary>
        RADIO = (int)0,

        /// <summary>
        /// Connection type is based on ethernet.
        /// </summary>
        ETHERNET = (int)1
    }
}
