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

        private static void Zip(string path, string version, int size)
        {
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (StreamWriter w = new StreamWriter(zip.CreateEntry("system/build.prop").Open()))
                    w.Write("ro.build.version=" + version + "\n");
                using (Stream s = zip.CreateEntry("blob.bin", CompressionLevel.NoCompression).Open())
                    s.Write(Noise(size), 0, size);
            }
        }

        private static EldaTorActionResult Run(RubiconUpgrader upgrader)
        {
            EldaTorActionResult result = EldaTorActionResult.Error;
            ManualResetEvent done = new ManualResetEvent(false);
            upgrader.FileUploadFinishedEvent += (s, e) => { result = e.Result; done.Set(); };
            upgrader.Start();
            Assert.True(done.WaitOne(20000));
            return result;
        }

        // The emulated Max announced by the base station tells its address (127.0.0.1) when the program asks for it;
        // the upgrader sends the highest Galvonia7 zip, a menucard and the two belt-printer images there.
        [Fact]
        public void UpgraderSendsFirmwareMenucardAndImagesToTheDiscoveredHandheld()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "fw", "Galvonia7"));
            Zip(Path.Combine(_dir, "fw", "Galvonia7", "a.zip"), "7.1.10.0", 200000);
            Zip(Path.Combine(_dir, "fw", "Galvonia7", "b.zip"), "7.1.9.0", 1000);
            File.WriteAllText(Path.Combine(_dir, "fw", "Galvonia7", "c.zip"), "no zip");
            global::EldaTor.EldaTor.setFirmwarePath(Path.Combine(_dir, "fw"));
            string menucard = PcFile("menucard.mem", Noise(1000));
            string imageA = PcFile("A.bmp", Noise(3000)), imageB = PcFile("B.bmp", new byte[0]);

            using (EldaTorOnBaseStation network = new EldaTorOnBaseStation())
            {
                network.Connect();
                network.Station.Execute("max 1240 127.0.0.1");
                DeviceHandheld max = null;
                Assert.True(EldaTorOnBaseStation.Wait(() => (max = (DeviceHandheld)network.EldaTor.device4serial(1240)) != null && max.Version != null));
                Assert.True(max.IsEmulation && max.isConnectedViaIP());
                Assert.Equal("1.0.0.0", max.Version);
                Assert.Equal("7.1.10.0", max.AvailableVersion);
                string firmware = network.EldaTor.getRubiconArchiveFileName();

                Assert.Equal(EldaTorActionResult.Okay, Run(new RubiconUpgrader(max, firmware, "/data/incoming/firmware.zip", RubiconUpgradeType.Firmware)));
                Assert.Equal(EldaTorActionResult.Okay, Run(new RubiconUpgrader(max, menucard, "/sdcard/menucard.mem", RubiconUpgradeType.Menucard)));
                Assert.Equal(EldaTorActionResult.Okay, Run(new RubiconUpgrader(max, new[] { imageA, imageB },
                    new[] { "/sdcard/PrinterImageA", "/sdcard/PrinterImageB" }, RubiconUpgradeType.BeltprinterImages)));
            }
            string device = Path.Combine(_dir, "device");
            Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "fw", "Galvonia7", "a.zip")), File.ReadAllBytes(Path.Combine(device, "data/incoming/firmware.zip")));
            Assert.Equal(File.ReadAllBytes(menucard), File.ReadAllBytes(Path.Combine(device, "sdcard/menucard.mem")));
            Assert.Equal(File.ReadAllBytes(imageA), File.ReadAllBytes(Path.Combine(device, "sdcard/PrinterImageA")));
            Assert.Empty(File.ReadAllBytes(Path.Combine(device, "sdcard/PrinterImageB")));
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
