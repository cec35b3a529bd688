using System;
using System.IO;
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

    /// <summary>A Sol stand-in (stubs/Sol) in a folder of its own, for a free host port on loopback.</summary>
    internal sealed class SolOnLoopback : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sol-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = Loopback.FreeUdpPort();
        public readonly SolStandIn.Handheld Sol;

        public SolOnLoopback(int serial)
        {
            Directory.CreateDirectory(Dir);
            Sol = new SolStandIn.Handheld(Path.Combine(Dir, "sol"), serial, Port);
        }

        public void Dispose()
        {
            Sol.Stop();
            Directory.Delete(Dir, true);
        }
    }
}
