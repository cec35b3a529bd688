using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BaseStation;
using EldaTor;
using EldaTor.States;
using Device = EldaTor.Device;
using Xunit;

namespace DordaDex.Tests
{
    // Classic handhelds powered on by the base-station stand-in, driven by EldaTor's state machines as the program
    // connects them (EldaTor.ConnectToGalvoniaNetwork on a serial port).
    [Collection("Driver")]
    public class ClassicHandheldTests : IDisposable
    {
        private const string Port = "/dev/ttyUSB95";
        private readonly BaseStationOnPty _pty = new BaseStationOnPty(Port, 60095);
        private readonly Station _station;
        private readonly EldaTor.EldaTor _eldaTor = LibManager.EldaTorInstance;

        public ClassicHandheldTests()
        {
            _station = _pty.Station;
            _eldaTor.ComPort = Port;
            _eldaTor.setBaudRate(115200);
            _eldaTor.ServerPort = 25095;   // the Ethernet side opens too; a port of its own
            Assert.True(_eldaTor.ConnectToGalvoniaNetwork());
            // the driver thread fills the list meanwhile: a slot it is just filling reads null
            Assert.True(Wait(() => _eldaTor.getDetectedOMBs().Any(d => d != null && d.Serialnumber == 60095)));
        }

        public void Dispose()
        {
            _eldaTor.disconnectFromOmanNetwork(true);
            _pty.Dispose();
        }

        private static bool Wait(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        private bool Shows(int serialNumber, string line)
        {
            return Wait(() => _station.Devices[serialNumber].Screen.Contains(line));
        }

        [Fact]
        public void HandheldsThatPowerOnGetTheirHomeScreen()
        {
            _station.Execute("max 9501");
            _station.Execute("don 9502");
            _station.Execute("leo2 9503");
            _station.Execute("leo 9504");
            Assert.True(Shows(9501, "text MAX Menu"));
            Assert.True(Shows(9501, "button 101 Rangecheck"));
            Assert.True(Shows(9502, "text Don Menu"));
            Assert.True(Shows(9502, "button 105 System Fonts"));
            Assert.True(Shows(9503, "text Leo2 Menu"));
            Assert.True(Shows(9503, "text 1 ... Rangecheck"));
            Assert.True(Shows(9504, "text Leo not supported in Galvonia System Center. Please use legacy zalmetro.exe tool in Galvonia Servicepackage."));
        }

        [Fact]
        public void RangeCheckCountsTheAnswersIntoTheRangeLogUntilExit()
        {
            int before = File.Exists(AlroVo.Support.RangelogFile) ? File.ReadAllLines(AlroVo.Support.RangelogFile).Length : 0;
            _station.Execute("max 9511");
            Assert.True(Shows(9511, "button 101 Rangecheck"));
            _station.Execute("touch 9511 101");
            Assert.True(Shows(9511, "text <range check>"));
            Assert.True(Shows(9511, "text   5  "));
            Assert.True(Shows(9511, "button 100  Exit "));
            _station.Devices[9511].Screen.Clear();
            _station.Execute("touch 9511 100");
            Assert.True(Shows(9511, "text MAX Menu"));
            string[] log = File.ReadAllLines(AlroVo.Support.RangelogFile).Skip(before).ToArray();
            Assert.Contains(log, l => l.StartsWith("RangeLog started for snr 9511"));
            Assert.True(log.Count(l => l.StartsWith("9511, ")) >= 5);
            Assert.Contains(log, l => l.StartsWith("RangeLog stopped for snr 9511"));
        }

        [Fact]
        public void SystemFontsPageThroughToTheHomeScreen()
        {
            _station.Execute("don 9512");
            Assert.True(Shows(9512, "button 105 System Fonts"));
            _station.Execute("touch 9512 105");
            Assert.True(Shows(9512, "text Font #0 (6x8)"));
            _station.Execute("touch 9512 103");
            Assert.True(Shows(9512, "text characters 0  to 127"));
            _station.Execute("touch 9512 103");
            Assert.True(Shows(9512, "text characters 128  to 255"));
            _station.Devices[9512].Screen.Clear();
            _station.Execute("touch 9512 103");
            Assert.True(Shows(9512, "text Don Menu"));
        }

        [Fact]
        public void FontViewersKeepTheirPageOnAnEntryThatIsNoNumber()
        {
            _station.Execute("max 9518");
            Assert.True(Shows(9518, "button 104 File Fonts"));
            _station.Execute("touch 9518 104");
            Assert.True(Wait(() => _station.Devices[9518].Screen.Exists(l => l.StartsWith("esc 53"))));
            _station.Execute("touch 9518 50");      // View
            Assert.True(Wait(() => _station.Devices[9518].Screen.Exists(l => l.StartsWith("esc 80"))));
            _station.Devices[9518].Screen.Clear();
            _station.Execute("touch 9518 49");      // the page button, a string too short to hold an entry
            Assert.True(Wait(() => _station.Devices[9518].Screen.Exists(l => l.StartsWith("esc 80"))));

            _station.Execute("don 9519");
            Assert.True(Shows(9519, "button 104 File Fonts"));
            _station.Execute("touch 9519 104");
            Assert.True(Wait(() => _station.Devices[9519].Screen.Exists(l => l.StartsWith("esc 53"))));
            _station.Execute("touch 9519 50");
            Assert.True(Wait(() => _station.Devices[9519].Screen.Exists(l => l.StartsWith("esc 80"))));
            _station.Devices[9519].Screen.Clear();
            _station.Execute("send 9519 21 0 0 31 0 0");   // the page button with an empty entry
            Assert.True(Wait(() => _station.Devices[9519].Screen.Exists(l => l.StartsWith("esc 80"))));
        }

        [Fact]
        public void KeyboardTestCountsEachKey()
        {
            _station.Execute("leo2 9513");
            Assert.True(Shows(9513, "text 2 ... Keyboardtest"));
            _station.Execute("key 9513 19");
            Assert.True(Shows(9513, "text                 Keyboard   Test"));
            _station.Execute("press 9513 5");
            Assert.True(Shows(9513, "text 1 "));
            _station.Execute("press 9513 5");
            Assert.True(Shows(9513, "text 2 "));
        }

        [Fact]
        public void FontDownloadSendsTheFontFileBlockByBlock()
        {
            string folder = Path.Combine(Path.GetTempPath(), "firmware95-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "MAX"));
            File.WriteAllBytes(Path.Combine(folder, "MAX", "CHFONT.DON"), new byte[3 * 128]);
            try
            {
                Assert.True(EldaTor.EldaTor.setFirmwarePath(folder));
                _station.Execute("max 9514");
                Assert.True(Shows(9514, "button 104 File Fonts"));
                _station.Execute("touch 9514 104");
                Assert.True(Wait(() => _station.Devices[9514].Screen.Exists(l => l.StartsWith("esc 53"))));   // the demo screen
                _station.Devices[9514].Screen.Clear();
                _station.Execute("touch 9514 49");
                Assert.True(Shows(9514, "text MAX Menu"));
                List<string> screen = _station.Devices[9514].Screen;
                Assert.Equal(3, screen.Count(l => l == "font block 128 bytes"));
                Assert.True(screen.IndexOf("font open FONT") < screen.IndexOf("font block 128 bytes"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MenucardModeShowsTheMenucardScreen()
        {
            _eldaTor.MCDownloaderMode = true;
            try
            {
                _station.Execute("max 9515");
                Assert.True(Shows(9515, "text MAX MaxMenuCard"));
            }
            finally
            {
                _eldaTor.MCDownloaderMode = false;
            }
        }

        [Fact]
        public void AnEmulatedHandheldIsAskedForItsAddressBeforeItsHomeScreen()
        {
            // an emulated Max at 127.0.0.1; the station answers the 0x98 request with that address
            _station.Execute("max 9516 127.0.0.1");
            Assert.True(Wait(() => _station.Received.ToArray().Any(t => t.SerialNumber == 9516 && t.Instruction == 0x98)));
            Assert.True(Shows(9516, "text MAX Menu"));
            Device max = _eldaTor.getDevices().Single(d => d.Serialnumber == 9516);
            Assert.Equal("127.0.0.1", max.IPAddress.ToString());
            Assert.Equal(GALVONIA.ZalmetroDRV.HermesManager.ConnectionType.IP, max.ConnectionType);
        }

        // A 1-bit bitmap, 16 x 4 pixels: file and info headers, two palette entries, rows of 4 bytes.
        private static void Bitmap(string path)
        {
            byte[] bmp = new byte[62 + 16];
            bmp[0] = (byte)'B'; bmp[1] = (byte)'M'; bmp[2] = (byte)bmp.Length; bmp[10] = 62;
            bmp[14] = 40; bmp[0x12] = 16; bmp[0x16] = 4; bmp[0x1A] = 1; bmp[0x1C] = 1;
            bmp[0x3A] = bmp[0x3B] = bmp[0x3C] = 0xFF;
            File.WriteAllBytes(path, bmp);
        }

        [Fact]
        public void BeltPrinterImagesGoOverBluetoothAndArePrinted()
        {
            string a = EldaTor.EldaTor.printerImageA, b = EldaTor.EldaTor.printerImageB;
            EldaTor.EldaTor.printerImageA = Path.GetTempFileName();
            EldaTor.EldaTor.printerImageB = Path.GetTempFileName();
            Bitmap(EldaTor.EldaTor.printerImageA);
            Bitmap(EldaTor.EldaTor.printerImageB);
            try
            {
                // a Max with Bluetooth (power-on byte 2: type 0x40, Bluetooth 0x08)
                _station.Execute("send 9517 30 3 1 48 0 0 0 0 0 0 0 0 0 0 0 0 0 0 0 0 0 0 0 0 0");
                Assert.True(Shows(9517, "button 102 Bluetooth"));
                _station.Execute("touch 9517 102");
                Assert.True(Shows(9517, "button 100 Download Images"));
                _station.Execute("touch 9517 100");
                Assert.True(Shows(9517, "printer job Step 2: belt printer image data to belt printer"));
                List<string> screen = _station.Devices[9517].Screen;
                // a line the host sent again (its ACK came late under load) is counted once
                Assert.Equal(8, screen.ToArray().Where(l => l.StartsWith("printer image ")).Distinct().Count());
                Assert.Contains("printer image 2 line 4", screen);
                _station.Execute("send 9517 24 0 0 0 0");   // the belt printer has the images
                Assert.True(Shows(9517, "printer job Printing images..."));
                Assert.Contains("printer text Stored Image 2", screen);
                screen.Clear();
                _station.Execute("send 9517 24 0 0 0 0");   // printed
                Assert.True(Shows(9517, "text MAX Bluetooth"));
                Assert.Equal(Device.Stati.normal, _eldaTor.getDevices().Single(d => d.Serialnumber == 9517).Status);
            }
            finally
            {
                File.Delete(EldaTor.EldaTor.printerImageA);
                File.Delete(EldaTor.EldaTor.printerImageB);
                EldaTor.EldaTor.printerImageA = a;
                EldaTor.EldaTor.printerImageB = b;
            }
        }

        // A desktop image in a firmware folder: version 3.02 in bytes 0..1, the signature, the kind of image in
        // every second byte from 9, then bytes with more than 16 values in each 128, so no block is packed.
        private static byte[] MakeFirmwareFolder(string folder)
        {
            byte[] image = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7 % 251)).ToArray();
            new byte[] { 3, 2, 0x55, 0xAA, 0xA5, 0x5A }.CopyTo(image, 0);
            for (int i = 0; i < "Desktop".Length; i++) image[9 + 2 * i] = (byte)"Desktop"[i];
            Directory.CreateDirectory(Path.Combine(folder, "MAX"));
            File.WriteAllBytes(Path.Combine(folder, "MAX", "mdesktop.bin"), image);
            return image;
        }

        [Fact]
        public void HandheldAskingForAnUpdateGetsEveryBlockAckByAck()
        {
            string folder = Path.Combine(Path.GetTempPath(), "firmware95-" + Guid.NewGuid().ToString("N"));
            byte[] image = MakeFirmwareFolder(folder);
            try
            {
                Assert.True(EldaTor.EldaTor.setFirmwarePath(folder));
                string errors = null;
                _eldaTor.readAvailableFWVersions(ref errors);
                // the loader's power-on (0x80, a MAX), then the versions; each block goes on the stand-in's ACK of the one before: setup 9.0, desktop 1.0, online 9.0, font 9.0
                _station.Execute("send 9521 30 80 0 40");
                _station.Execute("status 9521 FF 0 0 0 9 0 1 0 9 9 0 54 3");
                Assert.True(Shows(9521, "esc FC 6 bytes"));
                byte[] received = new byte[image.Length];
                int blocks = 0;
                // a block the host repeated (its ACK came late under load) is counted once
                foreach (Telegram t in _station.Received.ToArray().Where(t => t.SerialNumber == 9521 && t.Instruction == 0x10 && t.Data[1] == 0xFB).GroupBy(t => t.TelegramNumber).Select(g => g.First()))
                {
                    for (int i = 7; i < t.Data.Length; i++) received[BitConverter.ToInt32(t.Data, 2) + (i - 7 ^ 1)] = t.Data[i];
                    blocks++;
                }
                Assert.Equal(32, blocks);
                Assert.Equal(image, received);
                // the write datagram last: one 4096-byte block, the sum of the big-endian words, the desktop's target
                int sum = Enumerable.Range(0, image.Length / 2).Sum(i => image[2 * i] * 256 + image[2 * i + 1]) % 65536;
                Assert.Equal(new byte[] { 0x1B, 0xFC, 1, 0, (byte)sum, (byte)(sum >> 8), 0x10, 0 }, _station.Received.ToArray().Last(t => t.SerialNumber == 9521 && t.Instruction == 0x10).Data);
                _station.Execute("send 9521 30 80 0 40");
                _station.Execute("status 9521 FF 0 0 0 9 2 3 0 9 9 0 54 3");
                Assert.True(Shows(9521, "esc FD 0 bytes"));
                Device max = _eldaTor.getDevices().Single(d => d.Serialnumber == 9521);
                Assert.True(Wait(() => max.Status == Device.Stati.normal));
                Assert.Empty(max.firmwareVersionsPending);
            }
            finally
            {
                ClassicFWUpdater._availableFirmwareVersions.Clear();
                Directory.Delete(folder, true);
            }
        }
    }

    // The rules the classic jobs rest on: which files a handheld gets, how the firmware datagrams are built and
    // packed, and how the range check counts. They use EldaTor's static lists, so they run with the driver classes.
    [Collection("Driver")]
    public class ClassicUpdateRuleTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "firmware95-" + Guid.NewGuid().ToString("N"));

        public ClassicUpdateRuleTests()
        {
            Directory.CreateDirectory(_folder);
            ClassicFWUpdater._availableFirmwareVersions.Clear();
        }

        public void Dispose()
        {
            ClassicFWUpdater._availableFirmwareVersions.Clear();
            ClassicFWUpdater.UploadEntity = ClassicFWUpdater.UploadEntities.Firmware;
            EldaTor.EldaTor.setFirmwareUpdateForceMode(false);
            LibManager.EldaTorInstance.Codepage = EldaTor.EldaTor.Codepages.CODEPAGE_852;
            Directory.Delete(_folder, true);
        }

        private static FirmwareVersion Version(Device.DeviceType device, FirmwareVersion.firmwareVersionTypes type, byte major, byte minor)
        {
            FirmwareVersion version = new FirmwareVersion { _deviceType = device, _firmwareVersionType = type };
            version.setFirmwareVersionNumber(major, minor);
            return version;
        }

        private void Image(string device, string file, byte major, byte minor, string kind, int length, byte signature = 0x55)
        {
            byte[] image = new byte[length];
            new byte[] { major, minor, signature, 0xAA, 0xA5, 0x5A }.CopyTo(image, 0);
            for (int i = 0; i < kind.Length; i++) image[9 + 2 * i] = (byte)kind[i];
            Directory.CreateDirectory(Path.Combine(_folder, device));
            File.WriteAllBytes(Path.Combine(_folder, device, file), image);
        }

        [Fact]
        public void OnlyNewerFilesOfTheChosenEntityAreSent()
        {
            const Device.DeviceType MAX = Device.DeviceType.MAX;
            FirmwareVersion font850 = Version(MAX, FirmwareVersion.firmwareVersionTypes.Font, 1, 5), font852 = Version(MAX, FirmwareVersion.firmwareVersionTypes.Font, 1, 5);
            font850.Codepage = "850";
            font852.Codepage = "852";
            ClassicFWUpdater._availableFirmwareVersions.AddRange(new[]
            {
                Version(MAX, FirmwareVersion.firmwareVersionTypes.Desktop, 4, 0), Version(MAX, FirmwareVersion.firmwareVersionTypes.Online, 3, 10),
                font850, font852, Version(MAX, FirmwareVersion.firmwareVersionTypes.BLYMenuCard, 0, 0),
                Version(Device.DeviceType.DON, FirmwareVersion.firmwareVersionTypes.Setup, 9, 0)
            });
            LibManager.EldaTorInstance.Codepage = EldaTor.EldaTor.Codepages.CODEPAGE_850;
            DeviceHandheld max = new DeviceHandheld(MAX, 1, 0);
            max.addFirmwareVersion(Version(MAX, FirmwareVersion.firmwareVersionTypes.Desktop, 3, 99));
            max.addFirmwareVersion(Version(MAX, FirmwareVersion.firmwareVersionTypes.Online, 3, 9));
            FirmwareVersion font = Version(MAX, FirmwareVersion.firmwareVersionTypes.Font, 1, 5);
            font.Codepage = "850";
            max.addFirmwareVersion(font);
            max.addFirmwareVersion(Version(MAX, FirmwareVersion.firmwareVersionTypes.Setup, 0, 1));
            Assert.Equal(new[] { FirmwareVersion.firmwareVersionTypes.Desktop, FirmwareVersion.firmwareVersionTypes.Online,
                FirmwareVersion.firmwareVersionTypes.Online2, FirmwareVersion.firmwareVersionTypes.Online3 }, max.updateable().ToArray());
            // forced: the files of the entity that are not newer too, of the fonts only the chosen code page's
            EldaTor.EldaTor.setFirmwareUpdateForceMode(true);
            Assert.Equal(new[] { FirmwareVersion.firmwareVersionTypes.Desktop, FirmwareVersion.firmwareVersionTypes.Online,
                FirmwareVersion.firmwareVersionTypes.Online2, FirmwareVersion.firmwareVersionTypes.Online3, FirmwareVersion.firmwareVersionTypes.Font }, max.updateable().ToArray());
            EldaTor.EldaTor.setFirmwareUpdateForceMode(false);

            ClassicFWUpdater.UploadEntity = ClassicFWUpdater.UploadEntities.Codepage;
            Assert.Empty(max.updateable());
            // font mode: a font of another code page is replaced by the chosen one's, though not newer
            font.Codepage = "852";
            Assert.Equal(new[] { FirmwareVersion.firmwareVersionTypes.Font }, max.updateable().ToArray());
            // firmware mode: of the two newer fonts only the chosen code page's, once
            ClassicFWUpdater.UploadEntity = ClassicFWUpdater.UploadEntities.Firmware;
            font.setFirmwareVersionNumber(1, 4);
            Assert.Equal(new[] { FirmwareVersion.firmwareVersionTypes.Desktop, FirmwareVersion.firmwareVersionTypes.Online,
                FirmwareVersion.firmwareVersionTypes.Online2, FirmwareVersion.firmwareVersionTypes.Online3, FirmwareVersion.firmwareVersionTypes.Font }, max.updateable().ToArray());
            ClassicFWUpdater.UploadEntity = ClassicFWUpdater.UploadEntities.Menucard;
            Assert.Equal(new[] { FirmwareVersion.firmwareVersionTypes.BLYMenuCard }, max.updateable().ToArray());
        }

        [Fact]
        public void TheFolderScanRegistersSignedImagesByKindAndFontsByTheirLastBytes()
        {
            Image("MAX", "mdesktop.bin", 3, 2, "Desktop", 64);
            Image("MAX", "maxonl.bin", 3, 3, "Online", 64, 0);   // no signature
            Image("DON", "dononl.bin", 2, 7, "Online", 64);
            byte[] font = new byte[49152];
            new byte[] { 0x54, 0x03, 0, 4, 1 }.CopyTo(font, font.Length - 5);
            File.WriteAllBytes(Path.Combine(_folder, "MAX", "term1.852"), font);
            string errors = null;
            ClassicFWUpdater.initAvailableFirmwareVersions(_folder, ref errors);

            Assert.Equal(new[] { "MAX Font 1.04 codepage 852", "MAX Desktop 3.02", "DON Online 2.07" },
                ClassicFWUpdater._availableFirmwareVersions.Select(v => v.ToString().Split(new[] { " " + _folder }, StringSplitOptions.None)[0]));
            Assert.Contains("ROUTER - router.ver", errors);
        }

        [Fact]
        public void FirmwareDatagramsArePackedAndEndWithTheWriteDatagram()
        {
            DeviceHandheld max = new DeviceHandheld(Device.DeviceType.MAX, 2, 0);
            ZaldaVo.FirmwareUpdate update = new ZaldaVo.FirmwareUpdate(max, _folder, false, EldaTor.EldaTor.Codepages.CODEPAGE_852);
            File.WriteAllBytes(Path.Combine(_folder, "mdesktop.bin"), new byte[8192]);
            byte[][] blocks = update.buildUpdateDatagrams(max, FirmwareVersion.firmwareVersionTypes.Desktop).ToArray();
            // 64 records of one value each: the first header, then (1, value) per record, up to 128 bytes a block
            Assert.Equal(3, blocks.Length);
            Assert.Equal(new byte[] { 0x1B, 0xFB, 0, 0, 0, 0 }.Concat(Enumerable.Repeat(new byte[] { 1, 0 }, 61).SelectMany(b => b)), blocks[0]);
            Assert.Equal(new byte[] { 0x1B, 0xFB, 0x80, 0x1E, 0, 0, 1, 0, 1, 0, 1, 0 }, blocks[1]);
            Assert.Equal(new byte[] { 0x1B, 0xFC, 2, 0, 0, 0, 0x10, 0 }, blocks[2]);

            File.WriteAllBytes(Path.Combine(_folder, "mdesktop.bin"), new byte[25 * 4096]);
            Assert.Empty(update.buildUpdateDatagrams(max, FirmwareVersion.firmwareVersionTypes.Desktop));
            Assert.Equal(new byte[] { 0x1B, 0xFD }, update.buildUpdateDatagrams(max, FirmwareVersion.firmwareVersionTypes.FirmwareUpdatedSuccessfullyMessage).Single());
        }

        [Fact]
        public void RangeCheckCountsAnswersAndRestartsAfterADropout()
        {
            DeviceHandheld leo2 = new DeviceHandheld(Device.DeviceType.LEO_2, 9531, 0);
            RangeCheck check = new RangeCheck(leo2);
            check.Start();
            for (int i = 0; i < 12; i++) check.CalculateProgress();
            Assert.Equal(" 12  ", check.CountAsText);

            check.ZalmetroTimerElapsed(0);   // a window with an answer rearms the timer
            Assert.Equal(Device.Stati.normal, leo2.Status);
            check.ZalmetroTimerElapsed(0);   // a window without one: the handheld dropped out
            Assert.Equal(Device.Stati.communication_error, leo2.Status);
            check.CalculateProgress();
            Assert.Equal(Device.Stati.rangechecking, leo2.Status);
            Assert.Equal(" 13  ", check.CountAsText);
            check.Stop();
            Assert.Equal(Device.Stati.normal, leo2.Status);
        }
    }
}
