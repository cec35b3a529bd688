using System.Net;
using System.Net.Sockets;

namespace DordaDex.Tests
{
    internal static class Loopback
    {
        /// <summary>A UDP port on this machine that nothing uses now, for the host port of a test.</summary>
        public static int FreeUdpPort()
        {
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
    }
}
