using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Com.Fenvivia.Danube.Systemcenteragent.Protobuf;
using EldaTor.Rubicon;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;
using RubiconStandIn;
using Xunit;

namespace DordaDex.Tests
{
    // An emulated handheld (stubs/Rubicon) on loopback port 7005, the device address a discovered handheld would have.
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

        private static Result Send(RubiconApiModel model, string file, string devicePath)
        {
            using (FileStream stream = File.OpenRead(file))
                return model.SendFile(stream, devicePath, p => { }).Result;
        }

        [Fact]
        public void FirmwareMenucardAndImagesArriveWhole()
        {
            string zipPath = Path.Combine(_dir, "pc", "fw.zip");
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                using (Stream s = zip.CreateEntry("system/build.prop").Open())
                    s.Write(Encoding.ASCII.GetBytes("ro.build.version=7.1.2.3\n"), 0, 25);
                using (Stream s = zip.CreateEntry("blob.bin", CompressionLevel.NoCompression).Open())
                    s.Write(Noise(200000), 0, 200000);
            }
            string menucard = PcFile("menucard.mem", Noise(1000));
            string imageA = PcFile("A.bmp", Noise(3000)), imageB = PcFile("B.bmp", new byte[0]);

            using (RubiconChannel channel = new RubiconChannel(IPAddress.Loopback))
            {
                RubiconApiModel model = new RubiconApiModel(channel);
                Assert.Equal("1.0.0.0", model.GetDeviceInfo().FenviviaReleaseVersion);

                int lastProgress = 0;
                using (FileStream stream = File.OpenRead(zipPath))
                    Assert.False(model.SendFile(stream, "/data/incoming/firmware.zip", p => lastProgress = p).Result.Error);
                Assert.Equal(100, lastProgress);
                Assert.False(model.InstallFirmware("/data/incoming/firmware.zip").Result.Error);
                Assert.False(Send(model, menucard, "/sdcard/menucard.mem").Error);
                Assert.False(model.SetMenucard("/sdcard/menucard.mem").Result.Error);
                Assert.False(Send(model, imageA, "/sdcard/PrinterImageA").Error);
                Assert.False(Send(model, imageB, "/sdcard/PrinterImageB").Error);
                Assert.False(model.SetBeltprinterImage("/sdcard/PrinterImageB", 2).Result.Error);
            }
            string device = Path.Combine(_dir, "device");
            Assert.Equal(File.ReadAllBytes(zipPath), File.ReadAllBytes(Path.Combine(device, "data/incoming/firmware.zip")));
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
}
