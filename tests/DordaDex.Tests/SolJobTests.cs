using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using EldaTor;
using SolStandIn;
using Xunit;
using Device = EldaTor.Device;

namespace DordaDex.Tests
{
    // The mobile-device menu's Sol jobs through EldaTor connected for Ethernet only (COM port "none"), against the
    // Sol stand-in on loopback.
    [Collection("Driver")]
    public class SolJobTests : IDisposable
    {
        private readonly int _serial = new Random().Next(20000, 29999);
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "soljobs-" + Guid.NewGuid().ToString("N"));
        private readonly global::EldaTor.EldaTor _eldaTor = LibManager.EldaTorInstance;
        private Handheld _sol;
        private DeviceHermes _hermes;
        private volatile DeviceHermes _appeared;

        public SolJobTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Firmwares"));
            global::EldaTor.EldaTor.setFirmwarePath(Path.Combine(_dir, "Firmwares"));
            string errors = null;
            _eldaTor.readAvailableFWVersions(ref errors);       // as the window does before the Sol's version is read
            _eldaTor.DeviceAppearedEvent += Appeared;      // as the window learns of it
            _eldaTor.ComPort = "none";
            _eldaTor.ServerPort = Loopback.FreeUdpPort();
            Assert.True(_eldaTor.ConnectToGalvoniaNetwork());
            _sol = new Handheld(SolFile(""), _serial, _eldaTor.ServerPort);
            _sol.Start();
            _hermes = Normal();
        }

        private void Appeared(object sender, DeviceEventArgs e)
        {
            if (e.device is DeviceHermes && e.device.Serialnumber == _serial) _appeared = (DeviceHermes)e.device;
        }

        public void Dispose()
        {
            _eldaTor.DeviceAppearedEvent -= Appeared;
            _sol.Stop();
            _eldaTor.disconnectFromOmanNetwork(true);
            Directory.Delete(_dir, true);
            foreach (string logs in Directory.GetDirectories(AlroVo.Support.SystemCenterInMyDocuments, "HERMES_" + _serial + "_*"))
                Directory.Delete(logs, true);
        }

        private string SolFile(string name)
        {
            return Path.Combine(_dir, "sol", name);
        }

        private static bool Wait(Func<bool> condition)
        {
            for (int i = 0; i < 400 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        /// <summary>
        /// The Sol once it is powered on and back in normal status.
        /// </summary>
        private DeviceHermes Normal()
        {
            DeviceHermes hermes = null;
            Assert.True(Wait(() => (hermes = _appeared) != null
                && hermes.Version == _sol.Version.ToString() && hermes.Status == Device.Stati.normal));
            return hermes;
        }

        private static EldaTorActionEventArgs Finished(Action<EldaTorActionEventHandler> start)
        {
            EldaTorActionEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            start((s, e) => { result = e; done.Set(); });
            Assert.True(done.WaitOne(30000));
            return result;
        }

        [Fact]
        public void LogDownloadTakesTheLogFoldersAndTheTopFilesOnly()
        {
            foreach (string file in new[] { "system/a.txt", "data/sub/b.txt", "other/c.txt", "om_version", "junk.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SolFile(file)));
                File.WriteAllText(SolFile(file), file);
            }

            EldaTorActionEventArgs e = Finished(done => { _hermes.LogFilesReadFinishedEvent += done; _hermes.logFileDownload(false); });
            Assert.Equal(EldaTorActionResult.Okay, e.Result);
            string folder = Directory.GetDirectories(AlroVo.Support.SystemCenterInMyDocuments, "HERMES_" + _serial + "_*").Single();
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "logfile.zip")))
                Assert.Equal(new[] { "data/sub/b.txt", "om_version", "status.txt", "system/a.txt" }, zip.Entries.Select(z => z.FullName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void ALogDownloadGoesOnWithTheTopFilesWhenNoLogFolderIsLeftToList()
        {
            Directory.CreateDirectory(SolFile("system/.hidden"));      // the only folder left to list is hidden
            File.WriteAllText(SolFile("system/.hidden/x.txt"), "x");
            File.WriteAllText(SolFile("om_version"), "1.1");
            Assert.Equal(EldaTorActionResult.Okay, Finished(done => { _hermes.LogFilesReadFinishedEvent += done; _hermes.logFileDownload(false); }).Result);

            foreach (string folder in Directory.GetDirectories(SolFile("")))   // no log folder at all
                Directory.Delete(folder, true);
            Assert.Equal(EldaTorActionResult.Okay, Finished(done => { _hermes.LogFilesReadFinishedEvent += done; _hermes.logFileDownload(false); }).Result);
        }

        [Fact]
        public void ALogDownloadAbortedWhileTheStatusIsReadEndsOnceAsAborted()
        {
            Directory.CreateDirectory(SolFile("system"));
            File.WriteAllText(SolFile("system/a.txt"), "a");
            File.WriteAllText(SolFile("om_version"), "1.1");
            global::EldaTor.EldaTor.DeviceStateChangedEventHandler abort = (s, e) =>
            {
                if (e.device == _hermes && _hermes.Status == Device.Stati.requesting_status && _hermes.logDownloader != null)
                    _hermes.logDownloader.AbortDownload();
            };
            System.Collections.Generic.List<EldaTorActionResult> results = new System.Collections.Generic.List<EldaTorActionResult>();
            System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
            EventHandler<OmanDRVErrorEventArgs> error = (s, e) => errors.Add(e.Message);
            _eldaTor.DeviceStateChanged += abort;
            _eldaTor.OmanDRVError += error;     // what the window shows as an error
            try
            {
                Finished(done => { _hermes.LogFilesReadFinishedEvent += (s, e) => results.Add(e.Result); _hermes.LogFilesReadFinishedEvent += done; _hermes.logFileDownload(false); });
                Assert.True(Wait(() => _hermes.Status == Device.Stati.normal && _hermes.CheckAlive));
                Thread.Sleep(1000);
            }
            finally
            {
                _eldaTor.DeviceStateChanged -= abort;
                _eldaTor.OmanDRVError -= error;
            }
            Assert.Equal(EldaTorActionResult.Abort, Assert.Single(results));
            Assert.Empty(errors);
        }
    }

    public class HermesSetupTests
    {
        [Fact]
        public void SetupIniRoundTripKeepsOtherLinesAndAppendsNewKeys()
        {
            HermesSetup setup = new HermesSetup("channels=11\r\n# note\r\nHostname=\r\nPort=25000\r\n\r\n");
            Assert.Equal("11", setup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.Channels));
            Assert.Equal("", setup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.Hostname));     // "Hostname=" stays a bare line
            Assert.Equal("", setup.GetSetupValue(HermesSetup.HermesSetupEntryTypes.DHCP));

            setup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.Channels, "7");
            setup.SetSetupValue(HermesSetup.HermesSetupEntryTypes.DHCP, "1");
            Assert.Equal("channels=7\n# note\nHostname=\nPort=25000\nDHCP=1\n", setup.WriteToString());
            Assert.Equal("1", new HermesSetup(setup.WriteToString()).GetSetupValue(HermesSetup.HermesSetupEntryTypes.DHCP));
        }
    }
}
