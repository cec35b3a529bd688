using System;
using System.Drawing;
using System.IO;
using System.Linq;
using AlroVo;
using Galvonia.DordaDex.GUI;
using Xunit;

namespace DordaDex.Tests
{
    [Collection("Driver")]
    public class GuiTests
    {
        /// <summary>Runs the body with the user's config.xml put aside and restores it afterwards.</summary>
        private static void WithConfigFile(string content, Action<string> body)
        {
            string path = Path.Combine(Support.SystemCenterInMyDocuments, "config.xml");
            string saved = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                if (content != null)
                    File.WriteAllText(path, content);
                body(path);
            }
            finally
            {
                if (saved != null) File.WriteAllText(path, saved); else File.Delete(path);
            }
        }

        [Fact]
        public void WrittenSettingsAreReadBack()
        {
            WithConfigFile(null, path =>
            {
                ConfigData written = new ConfigData { ComPort = "none", HostPort = 25001, Maximized = true, FormBounds = new Rectangle(10, 20, 800, 600), CodePage = "CODEPAGE_1252" };
                Assert.True(written.Write());

                ConfigData read = new ConfigData();
                Assert.True(read.Read());
                Assert.Equal("none", read.ComPort);
                Assert.Equal(25001, read.HostPort);
                Assert.True(read.Maximized);
                Assert.Equal(new Rectangle(10, 20, 800, 600), read.FormBounds);
                Assert.Equal("CODEPAGE_1252", read.CodePage);
            });
        }

        [Fact]
        public void AFileOfAnotherVersionIsRejectedAndBadValuesKeepTheDefaults()
        {
            WithConfigFile("<Configuration version=\"2\"><HostPort>1</HostPort></Configuration>", path =>
            {
                ConfigData config = new ConfigData();
                Assert.False(config.Read());
                Assert.Equal(25000, config.HostPort);
            });
            WithConfigFile("<Configuration version=\"1\"><HostPort>abc</HostPort><Maximized>yes</Maximized><FormBounds>1;2;x;4</FormBounds></Configuration>", path =>
            {
                ConfigData config = new ConfigData();
                Assert.True(config.Read());
                Assert.Equal(25000, config.HostPort);
                Assert.False(config.Maximized);
                Assert.Equal(Rectangle.Empty, config.FormBounds);
            });
        }

        [Fact]
        public void HandheldSetupWithoutDhcpRefusesBadAddresses()
        {
            SetupFormDeviceConfig config = new SetupFormDeviceConfig { IsDhcpEnabled = false, IpAddress = "192.168.1.20", SubnetMask = "255.255.255.0" };
            string message;
            int errors;
            Assert.True(config.IsValidSettings(out message, out errors));

            config.IpAddress = "192.168.1.255";
            Assert.False(config.IsValidSettings(out message, out errors));
            Assert.Equal(1, errors);
            Assert.Contains("broadcast", message);

            config.SubnetMask = "255.0.255.0";
            config.IpAddress = "127.0.0.1";
            Assert.False(config.IsValidSettings(out message, out errors));
            Assert.Equal(2, errors);
        }
    }
}
