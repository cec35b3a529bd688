using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using File = System.IO.File;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using GALVONIA.ZalmetroDRV.Hermes.Forms;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;
using SolStandIn;
using Xunit;

namespace DordaDex.Tests
{
    // The driver's Hermes services as the facade joins them when it is opened for Ethernet only: the Sol stand-in
    // (stubs/Sol) finds the host port, powers on, and the jobs run on the device's event thread.
    [Collection("Driver")]
    public class HermesServiceTests : IDisposable
    {
        private const int Serial = 4712;
        private readonly SolOnLoopback _loopback = new SolOnLoopback(Serial);
        private readonly string _dir;
        private readonly ZalmetroDRVFacade _facade = new ZalmetroDRVFacade();
        private readonly Handheld _sol;
        private readonly SolDevice _device;
        private IDevice _appeared;

        public HermesServiceTests()
        {
            int port = _loopback.Port;
            _dir = _loopback.Dir;
            OMConfig config = new OMConfig("host");
            config.EnableRadio = false;
            config.LocalIpAddress = IPAddress.Loopback;
            config.ServerPort = port;
            _facade.Open(config);
            _facade.Devices.NewDevice += (s, e) => _appeared = e.Device;
            SolDevice device = null;
            ManualResetEvent powerOn = new ManualResetEvent(false);
            _facade.Hermes.DevicePowerOn += (s, e) => { device = (SolDevice)e.Device; powerOn.Set(); };
            _sol = _loopback.Sol;
            _sol.Start();
            Assert.True(powerOn.WaitOne(10000));
            _device = device;
        }

        public void Dispose()
        {
            _loopback.Dispose();
            _facade.Dispose();
        }

        private T OnDevice<T>(Action<Action<T>> job)
        {
            T result = default(T);
            ManualResetEvent done = new ManualResetEvent(false);
            _device.BeginInvoke(new Action(() => job(r => { result = r; done.Set(); })));
            Assert.True(done.WaitOne(10000));
            return result;
        }

        private string SolFile(string name)
        {
            return Path.Combine(_dir, "sol", name);
        }

        [Fact]
        public void SolAppearsAndPowersOn()
        {
            Assert.Same(_device, _appeared);
            Assert.Equal(Serial, _device.SerialNumber);
            Assert.Equal(new Version(1, 1), _device.Version);
            Assert.Equal(HermesManager.ConnectionType.IP, _device.ConnectionType);
            Assert.Equal(IPAddress.Loopback, _device.IPAddress);
            Assert.False(_device.FirmwareUpgradeFailed);
            for (int i = 0; i < 50 && _sol.StartedSession == 0; i++)
                Thread.Sleep(100);
            Assert.Equal(_sol.SessionId, _device.SessionID);
            Assert.Equal(_sol.SessionId, _sol.StartedSession);
        }

        [Fact]
        public void PingIsAnswered()
        {
            byte[] echo = OnDevice<byte[]>(done =>
            {
                _device.Diagnostics.EchoReplyReceived += (s, e) => done(e.Data.ToArray());
                _device.Diagnostics.Ping(new byte[] { 0xBB, 7 });
            });
            Assert.Equal(new byte[] { 0xBB, 7 }, echo);
        }

        [Fact]
        public void FileWrittenToTheSolReadsBack()
        {
            byte[] content = new byte[700];
            new Random(1).NextBytes(content);
            string local = Path.Combine(_dir, "up.bin");
            File.WriteAllBytes(local, content);

            OnDevice<object>(done => _device.FileIO.CopyFileToDeviceAsync(local, "data/up.bin", a => done(a), null, (a, p) => { }, null));
            Assert.Equal(content, File.ReadAllBytes(SolFile("data/up.bin")));

            string back = Path.Combine(_dir, "back.bin");
            OnDevice<object>(done => _device.FileIO.CopyFileFromDevice("data/up.bin", back, a => done(a), null));
            Assert.Equal(content, File.ReadAllBytes(back));
        }

        [Fact]
        public void DirectoryIsListed()
        {
            Directory.CreateDirectory(SolFile("data/sub"));
            File.WriteAllBytes(SolFile("data/a.txt"), new byte[300]);

            DirectoryEntry[] entries = OnDevice<DirectoryEntry[]>(done =>
                _device.FileIO.LsDir("data", LsDirMode.ListSize, (e, a) => done(e), null));

            Assert.Equal(new[] { "a.txt", "sub" }, entries.Select(e => e.Name));
            Assert.Equal(300, entries[0].Size);
            Assert.Equal(DirEntryType.Directory, entries[1].Type);
        }

        [Fact]
        public void FinishedUpdateRestartsTheSolInANewSession()
        {
            int session = _device.SessionID;
            ManualResetEvent powerOn = new ManualResetEvent(false);
            _facade.Hermes.DevicePowerOn += (s, e) => powerOn.Set();

            _device.BeginInvoke(new Action(() =>
            {
                _device.Maintenance.StartUpdateDownload();
                _device.Maintenance.UpdateDownloadFinished("update.bin");
            }));

            Assert.True(powerOn.WaitOne(10000));
            Assert.NotEqual(session, _device.SessionID);
            Assert.True(_device.FirmwareUpgradeFailed);     // no update.bin in the Sol's folder
        }

        [Fact]
        public void FormPostbackReturns()
        {
            bool complete = OnDevice<bool>(done =>
            {
                Form form = new Form(_device);
                new Label(form).Text = "Status";
                form.PostbackComplete += (s, e) => done(true);
                form.Show();
                form.DoPostback();
            });
            Assert.True(complete);
        }
    }

    // Command blocks as the services build them.
    public class CommandBlockTests
    {
        [Fact]
        public void LongCommandListsAreSplitIntoBlocksOfAtMost233Bytes()
        {
            ICommandList commands = ProtocolFactory.CreateCommandList();
            for (int i = 0; i < 3; i++)
                commands.Add(ProtocolFactory.CreateCommand(new byte[100]));

            ICommandList blocks = (ICommandList)HermesCommandBuilder.CreateCMDBlock(2, 5, commands);

            Assert.Equal(new[] { 200, 100 }, blocks.Cast<ICommandBlock>().Select(b => b.Commands.RawDataLength));
            commands.Add(ProtocolFactory.CreateCommand(new byte[234]));
            Assert.Throws<ArgumentOutOfRangeException>(() => HermesCommandBuilder.CreateCMDBlock(2, 5, commands));
        }
    }
}
