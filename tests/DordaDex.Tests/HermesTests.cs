using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GALVONIA.Ethernet.Hermes;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Utils.Hermes;
using SolStandIn;
using Xunit;

namespace DordaDex.Tests
{
    // A Sol handheld (stubs/Sol) on loopback finds the program's Ethernet link by UDP and is served over TCP.
    public class HermesTests : IDisposable
    {
        private const int Serial = 4711;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sol-" + Guid.NewGuid().ToString("N"));
        private readonly InputDataSynchronizationContext _context = new InputDataSynchronizationContext();
        private readonly CommunicationManager _comm;
        private readonly Handheld _sol;
        private readonly List<RawCommandBlock> _received = new List<RawCommandBlock>();

        public HermesTests()
        {
            int port = Loopback.FreeUdpPort();
            _comm = new CommunicationManager(new IPEndPoint(IPAddress.Loopback, port), "host", _context);
            _comm.Received += (s, e) => { lock (_received) _received.AddRange(e.CommandBlocks); };
            _sol = new Handheld(_dir, Serial, port);
        }

        public void Dispose()
        {
            _sol.Stop();
            _comm.Dispose();
            _context.Dispose();
            Directory.Delete(_dir, true);
        }

        private RawCommandBlock WaitFor(int service, byte command)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (_received)
                {
                    RawCommandBlock block = _received.FirstOrDefault(b => b.ServiceId == service && b.Data[0] == command);
                    if (block != null) return block;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no block " + service + "/" + command);
        }

        [Fact]
        public void HandshakeAndPowerOn()
        {
            int connected = 0;
            _comm.ClientConnected += (s, e) => connected = e.SerialNumber;
            ((IStartable)_comm).Start();
            _sol.Start();

            RawCommandBlock powerOn = WaitFor(0, 0x01);
            Assert.Equal(Serial, connected);
            Assert.Equal(0, powerOn.Address);
            Assert.Equal(_sol.SessionId, BitConverter.ToInt32(powerOn.Data.ToArray(), 7));
            Assert.Equal(IPAddress.Loopback, ((IHermesComm)_comm).GetIPAddress(Serial));
        }

        [Fact]
        public void PingIsEchoed()
        {
            ((IStartable)_comm).Start();
            _sol.Start();
            WaitFor(0, 0x01);

            byte[] ping = { 0x01, 3, 0xBB, 0x10, 0x00 };
            _comm.Send(Serial, new[] { new RawCommandBlock(128, 0, false, ping) });

            Assert.Equal(ping, WaitFor(128, 0x01).Data.ToArray());
        }

    }

    // The command blocks in a Hermes frame: [service][2 + n][address lo][address hi][n data bytes].
    public class HermesFrameTests
    {
        [Fact]
        public void PacketizerJoinsBlocksOfOneAddressAndSplitsAtTheLengthByte()
        {
            BlockPacketizer packetizer = new BlockPacketizer();
            packetizer.Enqueue(new RawCommandBlock(1, 2, false, new byte[] { 0x11, 229, 0 }));
            packetizer.Enqueue(new RawCommandBlock(1, 2, false, new byte[] { 0x14 }));
            packetizer.Enqueue(new RawCommandBlock(128, 0, false, new byte[250]));
            packetizer.Enqueue(new RawCommandBlock(128, 0, false, new byte[10]));
            List<byte> packet = new List<byte>();
            packetizer.GetPacket(packet, 4096);

            IList<RawCommandBlock> blocks = RawCommandBlock.GetCommandBlocks(packet, 0, packet.Count, false);
            Assert.Equal(new[] { 4, 250, 10 }, blocks.Select(b => b.Data.Count));
            Assert.Equal(new byte[] { 1, 6, 2, 0, 0x11, 229, 0, 0x14 }, packet.Take(8));
        }

        [Fact]
        public void BlockWithALengthBeyondThePacketIsRejected()
        {
            byte[] packet = { 0, 9, 0, 0, 0x01 };
            Assert.Throws<InvalidOperationException>(() => RawCommandBlock.GetCommandBlocks(packet, 0, packet.Length, false));
        }
    }
}
