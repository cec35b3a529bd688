using System;
using EldaTor.Columbus;
using Xunit;

namespace DordaDex.Tests
{
    // The board class comes from the native stand-in (stubs/RadPC), which reads RADPC_BOARD_CLASS.
    public class ColumbusTests
    {
        [Fact]
        public void RoutingColumbus700IsReadFromTheBoardInterface()
        {
            Environment.SetEnvironmentVariable("RADPC_BOARD_CLASS", "71");
            Assert.Equal(ColumbusType.C700MASTER, new ColumbusDriver(null).GetColumbusType(true));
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
