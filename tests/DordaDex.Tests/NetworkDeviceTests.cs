using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BaseStation;
using EldaTor;
using Xunit;
using Device = EldaTor.Device;

namespace DordaDex.Tests
{
    // The OMB and OMR/OMT menus' jobs through EldaTor as the program connects it (ComPort, baud rate, then
    // ConnectToGalvoniaNetwork), against the base-station stand-in on a socat pseudo-terminal pair.
    [Collection("Driver")]
    public class NetworkDeviceTests : IDisposable
    {
        private const string Port = "/dev/ttyUSB96";
        private readonly string _firmware = Path.Combine(Path.GetTempPath(), "firmware-" + Guid.NewGuid().ToString("N"));
        private readonly BaseStationOnPty _pty;
        private readonly Station _station;
        private readonly global::EldaTor.EldaTor _eldaTor = LibManager.EldaTorInstance;
        private readonly ConcurrentDictionary<int, DeviceRouter> _appeared = new ConcurrentDictionary<int, DeviceRouter>();

        public NetworkDeviceTests()
        {
            // as the window learns of them: the device lists themselves are filled on the driver's thread
            _eldaTor.DeviceAppearedEvent += Appeared;
            _pty = new BaseStationOnPty(Port, 60001);
            _station = _pty.Station;
            Directory.CreateDirectory(_firmware);
            global::EldaTor.EldaTor.setFirmwarePath(_firmware);
            ClassicFWUpdater._availableFirmwareVersions.Clear();
            _eldaTor.ComPort = Port;
            _eldaTor.setBaudRate(115200);
            _eldaTor.ServerPort = Loopback.FreeUdpPort();
            Assert.True(_eldaTor.ConnectToGalvoniaNetwork());
        }

        private void Appeared(object sender, DeviceEventArgs e)
        {
            if (e.device is DeviceRouter) _appeared[e.device.Serialnumber] = (DeviceRouter)e.device;
        }

        public void Dispose()
        {
            _eldaTor.DeviceAppearedEvent -= Appeared;
            _eldaTor.disconnectFromOmanNetwork(true);
            _pty.Dispose();
            Directory.Delete(_firmware, true);
        }

        private static bool Wait(Func<bool> condition, int seconds = 15)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        /// <summary>
        /// The network device once it is identified (status normal).
        /// </summary>
        private DeviceRouter Identified(int serialNumber)
        {
            DeviceRouter device = null;
            Wait(() => _appeared.TryGetValue(serialNumber, out device) && device.Status == Device.Stati.normal, 30);
            Assert.NotNull(device);
            Assert.Equal(Device.Stati.normal, device.Status);
            return device;
        }

        /// <summary>
        /// An OMB2 on the bus with firmware 7.60, which understands the 0x8E request.
        /// </summary>
        private DeviceRouter Omb2(int serialNumber)
        {
            _station.Execute("omb " + serialNumber);
            _station.Devices[serialNumber].Major = 7;
            _station.Devices[serialNumber].Minor = 60;
            return Identified(serialNumber);
        }

        /// <summary>
        /// An OMB2 firmware file (Omb2Update format) of the given number of 128-byte sectors, made for a TD145/5
        /// (image starts with 0x22 0x10), with the version list beside it.
        /// </summary>
        private void Omb2Firmware(int sectors, string version, string moreVersions = "")
        {
            byte[] file = new byte[128 * (sectors + 1)];
            file[8] = 1; file[10] = (byte)sectors; file[12] = 0x10;
            file[128] = 0x22; file[129] = 0x10;
            Directory.CreateDirectory(Path.Combine(_firmware, "OMB_2"));
            File.WriteAllBytes(Path.Combine(_firmware, "OMB_2", "router2.ver"), file);
            File.WriteAllText(Path.Combine(_firmware, "nw_devices_versions.txt"), "OMB2:" + version + Environment.NewLine + moreVersions);
            string errors = null;
            ClassicFWUpdater.initAvailableFirmwareVersions(_firmware, ref errors);
        }

        /// <summary>Runs the network update until EldaTor reports it finished.</summary>
        private void RunNetworkUpdate()
        {
            ManualResetEvent finished = new ManualResetEvent(false);
            global::EldaTor.EldaTor.NetworkUpdateFinished handler = (s, e) => finished.Set();
            _eldaTor.NetworkUpdateFinishedEvent += handler;
            try
            {
                _eldaTor.NetworkUpdate();
                Assert.True(finished.WaitOne(30000));
            }
            finally
            {
                _eldaTor.NetworkUpdateFinishedEvent -= handler;
            }
        }

        [Fact]
        public void OnlyDevicesWithANewerFirmwareMadeForThemNeedAnUpdate()
        {
            Omb2Firmware(1, "7.70", "Router2:3.x" + Environment.NewLine);
            DeviceRouter router = Identified(60001);
            DeviceRouter older = Omb2(50021);
            _station.Execute("omb 50022");
            _station.Devices[50022].Major = 7;
            _station.Devices[50022].Minor = 70;
            DeviceRouter same = Identified(50022);

            Assert.True(NetworkDevicesFWUpgrade.NeedsUpgrade(older));
            Assert.False(NetworkDevicesFWUpgrade.NeedsUpgrade(same));
            Assert.False(NetworkDevicesFWUpgrade.NeedsUpgrade(router));     // its version line is not well formed

            // a TD145/5 (0x8E reply byte 2 = 0) with a firmware file that is not for it
            string file = Path.Combine(_firmware, "OMB_2", "router2.ver");
            byte[] content = File.ReadAllBytes(file);
            content[128] = 0;
            File.WriteAllBytes(file, content);
            Assert.Equal(Device.UpdateModes.Update_TD145Slash5, older.UpdateMode);
            Assert.False(NetworkDevicesFWUpgrade.NeedsUpgrade(older));
        }

        [Fact]
        public void BlocksGoInOrderAndADeviceThatStopsAcknowledgingTimesOut()
        {
            Omb2Firmware(3, "7.70");
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(_firmware, "ROUTER2")).FullName, "router_2.ver"), new byte[128]);
            DeviceRouter first = Omb2(50031);
            DeviceRouter silent = Omb2(50032);
            _station.Devices[50032].Silent = true;
            RunNetworkUpdate();

            byte[][] blocks = _station.ReceivedFor(50031).Where(t => t.Data.Length > 0 && t.Data[0] == 0x80).Select(t => t.Data).ToArray();
            Assert.Equal(new byte[] { 0x80, 0x55, 0xAA }, blocks[0]);
            Assert.Equal(new[] { 0x10, 0x11, 0x12 }, blocks.Skip(1).Select(b => (int)b[1]));
            Assert.Equal(0, _station.Devices[50032].FlashBlocks);
            Assert.Equal(Device.Stati.normal, silent.Status);
            Assert.Equal("0.00", silent.Version);       // reset as after a finished upgrade
        }
    }
}
