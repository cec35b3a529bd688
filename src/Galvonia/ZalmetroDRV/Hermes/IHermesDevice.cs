/*
 * Public Hermes device contract. It adds a PreTransmit event, a BeginInvoke/EndInvoke pair, the
 * command buffer, resources, data download and the connection type to the basic device contract.
 */
using System;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Hermes.Bluetooth;
using GALVONIA.ZalmetroDRV.Hermes.Messaging;
using GALVONIA.ZalmetroDRV.Hermes.Ordercard;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Resources;
using GALVONIA.ZalmetroDRV.Hermes.Data;

namespace GALVONIA.ZalmetroDRV.Hermes
{
    public interface IHermesDevice : IDevice
    {
        event EventHandler PreTransmit;
        IAsyncResult BeginInvoke(Delegate method, params Object[] args);
        object EndInvoke(IAsyncResult asyncResult);

        IHermes Commands { get; }
        IResources Resources { get; }
        IData Data { get; }

        /// <summary>
        /// This ConnectionType is HermesManager's nested type, not the Commands.ConnectionType enum
        /// imported above.
        /// </summary>
        HermesManager.ConnectionType ConnectionType { get; }
    }
}
