using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EldaTor;
using EldaTor.Columbus;
using RomLoader;
using Xunit;

namespace DordaDex.Tests
{
    // The board class comes from the native stand-in (stubs/RadPC), which reads RADPC_BOARD_CLASS.
    [Collection("Driver")]
    public class ColumbusTests
    {
        [Fact]
        public void ColumbusRouterAnnouncedByTheBaseStationGetsItsBoardClass()
        {
            Environment.SetEnvironmentVariable("RADPC_BOARD_CLASS", "71");
            using (EldaTorOnBaseStation network = new EldaTorOnBaseStation())
            {
                network.Station.Router.TypeHigh = 0x55;     // Columbus in routing mode
                network.Station.Router.TypeLow = 0xAC;
                network.Connect();
                DeviceRouter router = network.EldaTor.getDetectedOMBs()[0];
                Assert.True(EldaTorOnBaseStation.Wait(() => router.ColumbusType == ColumbusType.C700MASTER));
                Assert.True(router.IsColumbus);
            }
        }

        /// <summary>
        /// Upgrades the Columbus router that the base station announces from ColumbusIO.hex (these lines) as the
        /// router menu does; returns the upload failure reported, or null.
        /// </summary>
        private static UploadFileErrorEventArgs Upgrade(ColumbusBoard board, IEnumerable<string> hexFile)
        {
            File.WriteAllLines(Path.Combine(board.Folder, "Router2Columbus", "ColumbusIO.hex"), hexFile);
            using (EldaTorOnBaseStation network = new EldaTorOnBaseStation())
            {
                network.Station.Router.TypeHigh = 0x55;
                network.Station.Router.TypeLow = 0xAC;
                network.Connect();
                DeviceRouter router = network.EldaTor.getDetectedOMBs()[0];
                Assert.True(EldaTorOnBaseStation.Wait(() => router.IsColumbus && router.Status == global::EldaTor.Device.Stati.normal));
                UploadFileErrorEventArgs failed = null;
                global::EldaTor.EldaTor.UploadFileFailedEvent handler = (s, e) => failed = e;
                network.EldaTor.UploadFileFailed += handler;
                try
                {
                    network.EldaTor.StartRouterDeviceUpgrade(new List<global::EldaTor.Device> { router }, false);
                    for (int i = 0; i < 600 && network.EldaTor.NetworkUpdateRunning; i++) Thread.Sleep(50);
                    Assert.False(network.EldaTor.NetworkUpdateRunning);
                }
                finally
                {
                    network.EldaTor.UploadFileFailed -= handler;
                }
                Assert.Equal(global::EldaTor.Device.Stati.normal, router.Status);
                return failed;
            }
        }

        /// <summary>
        /// Intel HEX lines of the data at 0x08000000: up to 16 bytes a record, after the extended linear address 0x0800.
        /// </summary>
        private static IEnumerable<string> Hex(byte[] data)
        {
            yield return ":020000040800F2";
            for (int offset = 0; offset < data.Length; offset += 16)
            {
                byte[] bytes = data.Skip(offset).Take(16).ToArray();
                byte[] record = new byte[] { (byte)bytes.Length, (byte)(offset >> 8), (byte)offset, 0 }.Concat(bytes).ToArray();
                yield return ":" + BitConverter.ToString(record).Replace("-", "") + ((byte)-record.Sum(b => b)).ToString("X2");
            }
            yield return ":00000001FF";
        }

        [Fact]
        public void ColumbusRouterUpgradeFlashesTheBoardThroughItsRomLoader()
        {
            byte[] data = new byte[3000];
            new Random(15).NextBytes(data);
            using (ColumbusBoard board = new ColumbusBoard())
            {
                // the start segment address record that hex files may carry is no data
                Assert.Null(Upgrade(board, Hex(data).TakeWhile(l => l != ":00000001FF").Concat(new[] { ":0400000300001234B3", ":00000001FF" })));
                Assert.Equal(data, board.Board.Flash.Take(data.Length));
                Assert.Equal(new[] { "BOOT0 1", "NRST 0", "NRST 1", "NRST 0", "BOOT0 0", "NRST 1" }, File.ReadAllLines(board.Pins));
            }
            using (ColumbusBoard board = new ColumbusBoard())
            {
                // records with a gap between them in one page: 0x000-0x00F, then 0x100 on
                string[] hex = Hex(data.Take(512).ToArray()).ToArray();
                Assert.Null(Upgrade(board, hex.Take(2).Concat(hex.Skip(17))));
                Assert.Equal(data.Take(16), board.Board.Flash.Take(16));
                Assert.All(board.Board.Flash.Skip(16).Take(240), b => Assert.Equal(0xFF, b));
                Assert.Equal(data.Skip(256).Take(256), board.Board.Flash.Skip(256).Take(256));
            }
        }

        [Fact]
        public void HexFileThatDoesNotParseIsRefusedBeforeTheBootPinsAreSet()
        {
            using (ColumbusBoard board = new ColumbusBoard())
            {
                string[] hex = Hex(new byte[32]).ToArray();
                hex[2] = hex[2].Substring(0, hex[2].Length - 2) + "00";      // a wrong checksum
                UploadFileErrorEventArgs failed = Upgrade(board, hex);
                Assert.NotNull(failed);
                Assert.Contains("Checksumm error", failed.ErrorMessage);
                Assert.False(File.Exists(board.Pins));
                Assert.All(board.Board.Flash, b => Assert.Equal(0xFF, b));
            }
        }

        [Fact]
        public void AnUpgradeThatTheBoardDoesNotAnswerLeavesItsRomLoader()
        {
            using (ColumbusBoard board = new ColumbusBoard())
            {
                board.Board.Stop();
                Assert.NotNull(Upgrade(board, Hex(new byte[32])));
                string[] pins = File.ReadAllLines(board.Pins);
                Assert.Equal(new[] { "BOOT0 0", "NRST 1" }, pins.Skip(pins.Length - 2));
            }
        }

        [Fact]
        public void UnlistedBoardClassIsRejected()
        {
            Environment.SetEnvironmentVariable("RADPC_BOARD_CLASS", "60");
            try
            {
                Assert.Throws<InvalidOperationException>(() => new ColumbusDriver(null).GetColumbusType(false));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RADPC_BOARD_CLASS", null);
            }
        }
    }

    // The controller of a Columbus 700 board (stubs/RomLoader) on the far end of a socat pseudo-terminal pair whose near
    // end is the port the driver names for it, COM7, which Mono opens as a path in the working folder. The RadPC
    // stand-in logs the pin settings to the file Pins, and the firmware folder is Folder.
    internal sealed class ColumbusBoard : IDisposable
    {
        private readonly string _port = Path.GetFullPath("COM7");
        private readonly string _far = Path.Combine(Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "columbus-" + Guid.NewGuid().ToString("N"));
        public readonly string Pins;
        public readonly Board Board;

        public ColumbusBoard()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Router2Columbus"));
            global::EldaTor.EldaTor.setFirmwarePath(Folder);
            Pins = Path.Combine(Folder, "pins");
            Environment.SetEnvironmentVariable("RADPC_BOARD_CLASS", "71");
            Environment.SetEnvironmentVariable("RADPC_PINS", Pins);
            _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + _port + " pty,raw,echo=0,link=" + _far) { UseShellExecute = false });
            Assert.True(EldaTorOnBaseStation.Wait(() => File.Exists(_port) && File.Exists(_far)));
            Board = new Board(_far, Pins, null);
            Board.Start();
        }

        public void Dispose()
        {
            Board.Stop();
            _socat.Kill();
            _socat.WaitForExit();
            File.Delete(_port);
            File.Delete(_far);
            Environment.SetEnvironmentVariable("RADPC_PINS", null);
            Directory.Delete(Folder, true);
        }
    }
}
