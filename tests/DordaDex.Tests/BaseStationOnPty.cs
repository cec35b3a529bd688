using System;
using System.Diagnostics;
using System.IO;
using BaseStation;
using Xunit;

namespace DordaDex.Tests
{
    // The base-station stand-in (stubs/BaseStation) at the far end of a socat pseudo-terminal pair whose near end is
    // linked under /dev like a USB serial adapter, so that the program finds it among its COM ports.
    internal sealed class BaseStationOnPty : IDisposable
    {
        private readonly string _port;
        private readonly string _far = Path.Combine(Path.GetTempPath(), "basestation-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        public readonly Station Station;

        public BaseStationOnPty(string port, int routerSerialNumber)
        {
            _port = port;
            _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + _far) { UseShellExecute = false });
            Assert.True(EldaTorOnBaseStation.Wait(() => File.Exists(port) && File.Exists(_far)));
            Station = new Station(_far, routerSerialNumber);
            Station.Start();
        }

        public void Dispose()
        {
            Station.Stop();
            _socat.Kill();
            _socat.WaitForExit();
            File.Delete(_port);
            File.Delete(_far);
        }
    }
}
