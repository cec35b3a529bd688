using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BaseStation;
using EldaTor;
using EldaTor.Rubicon;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;
using RubiconStandIn;
using Xunit;

namespace DordaDex.Tests
{
    // An emulated handheld (stubs/Rubicon) on loopback port 7005, the device address a discovered handheld would have.
    [Collection("Driver")]
    public class RubiconTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "rubicon-" + Guid.NewGuid().ToString("N"));
        private readonly Handheld _handheld;

        public RubiconTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "pc"));
            _handheld = new Handheld(Path.Combine(_dir, "device"), "1.0.0.0");
            _handheld.Start();
        }

        public void Dispose()
        {
            _handheld.Stop();
            Directory.Delete(_dir, true);
        }

        private string PcFile(string name, byte[] content)
        {
            string path = Path.Combine(_dir, "pc", name);
            File.WriteAllBytes(path, content);
            return path;
        }

        private static byte[] Noise(int length)
        {
            byte[] bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            return bytes;
        }

        [Fact]
        public void AbortStopsSendingAndAMissingFileIsAnError()
        {
            string big = PcFile("big.zip", Noise(300000));
            using (RubiconChannel channel = new RubiconChannel(IPAddress.Loopback))
            {
                RubiconApiModel model = new RubiconApiModel(channel);
                using (FileStream stream = File.OpenRead(big))
                    Assert.False(model.SendFile(stream, "/data/incoming/firmware.zip", p => model.AbortSendFile()).Result.Error);
                Assert.True(new FileInfo(Path.Combine(_dir, "device/data/incoming/firmware.zip")).Length < 300000);
                Assert.True(model.SetMenucard("/sdcard/none.mem").Result.Error);
            }
        }
    }

    // EldaTor connected as the program connects it to a COM port (here a socat pseudo terminal listed like a USB
    // adapter) whose far end is the base-station stand-in (stubs/BaseStation) with router 60097.
    internal sealed class EldaTorOnBaseStation : IDisposable
    {
        private const string Port = "/dev/ttyUSB97";
        private readonly BaseStationOnPty _pty = new BaseStationOnPty(Port, 60097);
        public readonly Station Station;
        public readonly global::EldaTor.EldaTor EldaTor = LibManager.EldaTorInstance;

        public EldaTorOnBaseStation()
        {
            Station = _pty.Station;
        }

        public static bool Wait(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        public void Connect()
        {
            EldaTor.ComPort = Port;
            Assert.Equal(Port, EldaTor.ComPort);
            EldaTor.setBaudRate(115200);
            EldaTor.ServerPort = Loopback.FreeUdpPort();
            Assert.True(EldaTor.ConnectToGalvoniaNetwork());
            Assert.True(Wait(() => EldaTor.getDetectedOMBs().Count > 0));
        }

        public void Dispose()
        {
            EldaTor.disconnectFromOmanNetwork(true);
            EldaTor.ComPort = global::EldaTor.EldaTor.NULLCOMPORT;
            _pty.Dispose();
        }
    }
}
