using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EldaTor;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.Hermes.Forms;
using SolStandIn;
using Xunit;

namespace DordaDex.Tests
{
    // A Sol (stubs/Sol) joins EldaTor as the program connects it with the COM port "none": the host port comes from
    // the setting, the keep-alive pings every second (as with "-soltimer 1").
    [Collection("Driver")]
    public class SolKeepAliveTests : IDisposable
    {
        private const int Serial = 4713;
        private readonly SolOnLoopback _loopback = new SolOnLoopback(Serial);
        private readonly global::EldaTor.EldaTor _eldaTor = LibManager.EldaTorInstance;
        private readonly List<Device> _appeared = new List<Device>(), _disappeared = new List<Device>();
        private readonly Handheld _sol;

        public SolKeepAliveTests()
        {
            int port = _loopback.Port;
            global::EldaTor.EldaTor.setFirmwarePath(_loopback.Dir);
            string errors = null;
            _eldaTor.readAvailableFWVersions(ref errors);
            DeviceHermes.KeepAliveTimerSeconds = 1;
            _eldaTor.ServerPort = port;
            _eldaTor.DeviceAppearedEvent += Appeared;
            _eldaTor.DeviceDisappearedEvent += Disappeared;
            Assert.True(_eldaTor.ConnectToGalvoniaNetwork());
            _sol = _loopback.Sol;
            _sol.Start();
        }

        public void Dispose()
        {
            _loopback.Dispose();
            _eldaTor.disconnectFromOmanNetwork(true);
            _eldaTor.DeviceAppearedEvent -= Appeared;
            _eldaTor.DeviceDisappearedEvent -= Disappeared;
            DeviceHermes.KeepAliveTimerSeconds = 4;
        }

        private void Appeared(object sender, DeviceEventArgs e)
        {
            lock (_appeared) _appeared.Add(e.device);
        }

        private void Disappeared(object sender, DeviceEventArgs e)
        {
            lock (_appeared) _disappeared.Add(e.device);
        }

        private static bool Wait(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void KeepAliveHoldsTheSolWhichIsRemovedWhenItStops()
        {
            DeviceHermes sol = null;
            Assert.True(Wait(() => { lock (_appeared) sol = _appeared.OfType<DeviceHermes>().FirstOrDefault(); return sol != null; }, 10));
            Assert.Equal(Serial, sol.Serialnumber);
            Assert.Equal(HermesManager.ConnectionType.IP, sol.ConnectionType);
            // The status screen (SolHome): a form with three labels and a progress bar.
            Assert.True(Wait(() => { lock (_sol.Widgets) return _sol.Widgets.Count == 4; }, 5));
            Assert.Single(_sol.Forms);
            byte label = (byte)WidgetType.LABEL;
            Assert.Equal(new[] { label, label, label, (byte)WidgetType.PROGRESSBAR }, _sol.Widgets);

            Thread.Sleep(5000);         // more than three unanswered pings would take
            Assert.Equal(Device.Stati.normal, sol.Status);
            Assert.Empty(_disappeared);

            _sol.Stop();
            Assert.True(Wait(() => sol.Status == Device.Stati.communication_error, 5));
            Assert.True(Wait(() => { lock (_appeared) return _disappeared.Contains(sol); }, 15));
        }
    }
}
