using System;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    /// <summary>
    /// A device having a router, that is capable of communicating with devices in the GALVONIA network.
    /// </summary>
    internal interface IRoutingDevice : INetworkDevice, IClassicDevice
	{
        /// <summary>
        /// Asks the router for its serial number. The callback runs when the answer arrives. The
        /// return value tells whether the request was sent.
        /// </summary>
        Boolean RequestOMBSNR(GetSerialNumberCallback callback);
	}
}
