using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BaseStation;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.Utils;
using Xunit;

namespace DordaDex.Tests
{
    // The driver opened on a serial port whose far end is the base-station stand-in (stubs/BaseStation), joined by a
    // socat pseudo-terminal pair that is listed like a USB serial adapter. The driver's configuration is static,
    // as the program has one driver at a time: the classes that open one run one after another.
    [Collection("Driver")]
    public class RadioLinkTests : IDisposable
    {
        private const string Port = "/dev/ttyUSB91";
        private readonly BaseStationOnPty _pty = new BaseStationOnPty(Port, 60001);
        private readonly Station _station;
        private readonly ZalmetroDRVFacade _facade = new ZalmetroDRVFacade();
        private readonly List<IDevice> _devices = new List<IDevice>();
        private readonly List<int> _removed = new List<int>();

        public RadioLinkTests()
        {
            _station = _pty.Station;
            OMConfig config = new OMConfig(Port, "host");
            config.EnableRadio = true;
            config.EnableEthernet = false;
            config.MaintenanceMode = true;
            _facade.Open(config);
            _facade.Devices.NewDevice += (s, e) => { lock (_devices) _devices.Add(e.Device); };
            _facade.Devices.DeviceRemoved += (s, e) => { lock (_devices) _removed.Add(e.Device.SerialNumber); };
        }

        public void Dispose()
        {
            _facade.Dispose();
            _pty.Dispose();
        }

        private static bool Wait(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        private IDevice Device(int serialNumber)
        {
            IDevice device = null;
            Wait(() => { lock (_devices) device = _devices.FirstOrDefault(d => d.SerialNumber == serialNumber); return device != null; });
            return device;
        }

        [Fact]
        public void RouterLogsInAndDevicesAppearAndGo()
        {
            Assert.Equal(GALVONIADeviceType.ROUTER, Device(60001).DeviceType);
            Assert.True(_station.LoggedIn);

            _station.Execute("omb 50001");
            _station.Execute("max 1234");
            _station.Execute("leo2 1235");
            _station.Execute("omt 1300");
            Assert.Equal(GALVONIADeviceType.OMB_SLAVE, Device(50001).DeviceType);
            Assert.IsAssignableFrom<IMax>(Device(1234));
            Assert.IsAssignableFrom<ILeo2>(Device(1235));
            Assert.IsAssignableFrom<IOmt>(Device(1300));

            _station.Execute("drop 50001");
            Assert.True(Wait(() => { lock (_devices) return _removed.Contains(50001); }));

            // a round asked of the network, with the routers' timer stopped, ends in its callback with the list up to date
            _facade.Network.StopNetworkInspection();
            _station.Execute("omb 50003");
            bool listed = false;
            Assert.True(_facade.Network.InspectNetwork(n => listed = n.GetNetworkDevices().Any(d => d.SerialNumber == 50003)));
            Assert.True(Wait(() => listed));
        }

        [Fact]
        public void ChannelIsReadAndSet()
        {
            _station.Execute("omb 50002");
            IRoutingDevice omb = (IRoutingDevice)Device(50002);
            int channel = -1;
            omb.GetChannelNumber((d, c) => channel = c);
            Assert.True(Wait(() => channel == 1));

            omb.Commands.SendSequence(new byte[] { 0x01, 7 });
            omb.Transmit();
            Assert.True(Wait(() => _station.Devices[50002].Channel == 7));
        }
    }
}
