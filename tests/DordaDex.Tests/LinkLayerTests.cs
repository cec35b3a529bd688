using System.Collections.Generic;
using System.Linq;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.ProtocolLayer.Compression;
using GALVONIA.ZalmetroDRV.ProtocolLayer.Device;
using GALVONIA.ZalmetroDRV.Utils;
using Xunit;

namespace DordaDex.Tests
{
    // The rules of the serial link below the devices: framing, checksums, one telegram on the way per device.
    public class LinkLayerTests
    {
        // A framer on a port that is never opened; what it would write is kept.
        private class RecordingFramer : ProtocolFramer20
        {
            public readonly List<ICompressibleTelegram> Sent = new List<ICompressibleTelegram>();
            public RecordingFramer() : base("/dev/null", 115200) { }
            public override void SendTelegram(ICompressibleTelegram telegram, int retryCounter) { Sent.Add(telegram); }
        }

        // snr 0x2710, telNr 5, ROUTER_CMD, data 10 81: the DLE in serial number and data is doubled, CRC little endian
        private static readonly byte[] Frame = { 0x10, 0x02, 0x10, 0x10, 0x27, 0x00, 0x05, 0x70, 0x10, 0x10, 0x81, 0x10, 0x03, 0xE7, 0xC2 };

        [Fact]
        public void TelegramIsFramedWithDoubledDleAndCrc()
        {
            CompressibleTelegram tele = new CompressibleTelegram(0x2710, Type0_Instruction.ROUTER_CMD_INSTR);
            tele.TelegramNumber = 5;
            tele.Data.Add(ProtocolFactory.CreateCommand(new byte[] { 0x10, 0x81 }));

            Assert.Equal(Frame, tele.BuildTelegram());
            tele.CheckSumCalculator = SumCheckSumCalculator.Instance;
            Assert.Equal(new byte[] { 0x3D, 0x01 }, tele.BuildTelegram().Skip(13));
        }

        [Fact]
        public void ReceivedFramesAreCheckedAckedAndPassedOnlyAfterLogin()
        {
            RecordingFramer framer = new RecordingFramer();
            List<ITelegramType0> passed = new List<ITelegramType0>();
            framer.ReceivedData += (s, e) => passed.Add(((ReceivedTelegram_EventArgs)e).Telegram);

            framer.ProcessReceivedData(Frame, 0, 6);   // a frame in two pieces
            framer.ProcessReceivedData(Frame, 6, Frame.Length - 6);
            byte[] broken = (byte[])Frame.Clone();
            broken[14] ^= 1;
            framer.ProcessReceivedData(broken, 0, broken.Length);
            Assert.Empty(passed);                      // not logged in: only XMT_ROUTER goes on
            Assert.Single(framer.Sent);                // the ACK of the whole frame, none for the broken one
            Assert.Equal(Type0_Instruction.ACK_INSTR, framer.Sent[0].Instruction);
            Assert.Equal(5, framer.Sent[0].TelegramNumber);

            CompressibleTelegram login = new CompressibleTelegram(60001, Type0_Instruction.HOST_LOGIN_INSTR);
            framer.ProcessReceivedData(login.BuildTelegram(), 0, login.BuildTelegram().Length);
            framer.ProcessReceivedData(Frame, 0, Frame.Length);
            Assert.Equal(new[] { Type0_Instruction.HOST_LOGIN_INSTR, Type0_Instruction.ROUTER_CMD_INSTR }, passed.Select(t => t.Instruction).ToArray());
        }

        [Fact]
        public void AFrameWhoseHandlingThrowsIsDroppedAndTheNextIsRead()
        {
            RecordingFramer framer = new RecordingFramer();
            int passed = 0;
            framer.ReceivedData += (s, e) => { passed++; throw new System.InvalidOperationException(); };
            byte[] xmt = new CompressibleTelegram(0x2710, Type0_Instruction.XMT_ROUTER_INSTR).BuildTelegram();
            framer.ProcessReceivedData(xmt, 0, xmt.Length);
            framer.ProcessReceivedData(Frame, 0, Frame.Length);
            Assert.Equal(1, passed);
            Assert.Equal(5, framer.Sent.Last().TelegramNumber);   // the second frame is acked
        }

        [Fact]
        public void OneTelegramIsOnTheWayUntilAckedRepeatedOrDroppedByNak()
        {
            RecordingFramer framer = new RecordingFramer();
            ProtocolHandler handler = new ProtocolHandler();
            OMBDevice omb = new OMBDevice(50001, framer, handler);
            omb.Send(ProtocolFactory.CreateTelegramType0(50001, Type0_Instruction.ROUTER_CMD_INSTR));
            omb.Send(ProtocolFactory.CreateTelegramType0(50001, Type0_Instruction.ROUTER_CMD_INSTR));
            omb.Send(ProtocolFactory.CreateTelegramType0(50001, Type0_Instruction.ROUTER_CMD_INSTR));
            Assert.Equal(new byte[] { 1 }, framer.Sent.Select(t => t.TelegramNumber));

            omb.TimerFired();                           // no ACK: repeated
            omb.ReceivedAck(7);                         // not the one on the way
            omb.ReceivedAck(1);
            omb.ReceivedNak(2, NakReason.BUFFER_FULL);  // repeated
            omb.ReceivedNak(2, NakReason.SAME_TEL_NR);  // dropped, the next goes
            Assert.Equal(new byte[] { 1, 1, 2, 2, 3 }, framer.Sent.Select(t => t.TelegramNumber));
        }

        [Fact]
        public void RepeatedTelegramNumberIsPassedOnOnce()
        {
            ProtocolHandler handler = new ProtocolHandler();
            int received = 0;
            handler.ReceivedTelegram += e => received++;
            HandHeldDevice device = new HandHeldDevice(1234, new RecordingFramer(), handler);
            ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(1234, Type0_Instruction.KEYB_INSTR);
            tele.TelegramNumber = 9;

            device.ReceivedTelegramType0(tele);
            device.ReceivedTelegramType0(tele);
            Assert.Equal(1, received);
        }
    }
}
