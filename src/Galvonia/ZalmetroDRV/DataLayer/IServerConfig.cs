/*
 * Listening-server settings: the port, whether remote connections are on, an array of restricting
 * IP addresses, and remote config changes.
 */
using System;
using System.Net;

namespace GALVONIA.ZalmetroDRV.DataLayer
{
    internal interface IServerConfig
    {
        Int32 ListenPort { get; set; }

        Boolean RemoteConnectionEnabled { get; set; }
        IPAddress[] RestrictedToIpAddresses { get; set; }
        Boolean AllowRemoteConfigChanges { get; set; }
    }
}
