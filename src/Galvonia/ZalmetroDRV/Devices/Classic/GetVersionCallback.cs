/*
 * Callback that receives the queried network device together with its reported Version.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    internal delegate void GetVersionCallback(INetworkDevice device, Version version);
}
