using System;
using EldaTor;
using EldaTor.Columbus;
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
}
