/*
 * Hermes communication that also raises an event when a client connects and can disconnect a
 * client by its serial number.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
    internal interface IHermesCommChannel : IHermesComm, IDisposable
    {
        void DisconnectClient(int serialNumber);

        event EventHandler<ClientConnectedEventArgs> ClientConnected;
    }
}
