using System;
using System.Collections.Generic;
using System.Linq;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Utils.Hermes;
using Xunit;

namespace DordaDex.Tests
{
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
