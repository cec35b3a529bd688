using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlroVo;
using BaseStation;
using Galvonia.DordaDex.GUI;
using Xunit;
using MainWindow = Galvonia.DordaDex.GUI.DordaDex;

namespace DordaDex.Tests
{
    // The main window as the program starts it, on one UI thread that pumps its messages all the time (the driver
    // posts into the window from its own threads). Its COM port (config.xml) is a socat pseudo terminal whose far end
    // is the base-station stand-in with a router and an OMB; the Sol stand-in speaks to the port given with -udp.
    // Message boxes are answered Yes or OK as they come and their texts kept; other dialogs are left to the test.
    public class MainWindowOnStandIns : IDisposable
    {
        private const string Port = "/dev/ttyUSB98";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "guijob-" + Guid.NewGuid().ToString("N"));
        // the files the tests choose in the window's file dialogs, none named as an image: Mono's dialog draws
        // thumbnails of a folder's images on a thread that deadlocks with the dialog when it is stopped
        public string Chosen(string name)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "chosen"));
            return Path.Combine(Dir, "chosen", name);
        }
        private readonly string _configPath = Path.Combine(Support.SystemCenterInMyDocuments, "config.xml");
        private readonly string _savedConfig;
        private readonly BaseStationOnPty _pty;
        public readonly Station Station;
        public SolStandIn.Handheld Sol;
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Messages = new System.Collections.Concurrent.ConcurrentQueue<string>();
        public readonly List<Exception> Errors = new List<Exception>();
        public readonly int UdpPort;
        // each window gets devices of its own serial numbers: the devices of an earlier link report their
        // disappearance some seconds after it ended, and a window removes the rows of that serial number
        private static int _windows;
        public readonly int Omb = 50098 + _windows, Router = 60098 + _windows, SolSerial = 4798 + _windows++;
        // One UI thread serves the windows of all fixtures: Mono's X11 driver and its WindowsFormsSynchronizationContext
        // (which posts to one control, made on the first thread that needed it) do not get along with one per window.
        private static readonly Form _ui = UiThread();
        private static MainWindowOnStandIns _current;
        public MainWindow Window;

        public MainWindowOnStandIns() : this(0)
        {
        }

        /// <summary>A window that checks the network the given seconds after a network device is found (0: never).</summary>
        protected MainWindowOnStandIns(int networkCheckDelay)
        {
            Directory.CreateDirectory(Dir);
            // as at the program's start: no firmware versions read, no device of an earlier test's link watched
            global::EldaTor.ClassicFWUpdater._availableFirmwareVersions.Clear();
            Type timer = typeof(ConfigData).Assembly.GetType("AlroVo.ZalmetroTimer");
            System.Collections.IDictionary watches = (System.Collections.IDictionary)timer.GetField("watches", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (watches)
                foreach (object user in watches.Keys.Cast<object>().ToList())
                    timer.GetMethod("StopWatching").Invoke(null, new[] { user });
            _savedConfig = File.Exists(_configPath) ? File.ReadAllText(_configPath) : null;
            UdpPort = Loopback.FreeUdpPort();
            File.WriteAllText(_configPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Configuration version=\"1\"><ComPort>" + Port +
                                           "</ComPort><HostPort>1</HostPort><NetworkConfigurationDelay>" + networkCheckDelay + "</NetworkConfigurationDelay></Configuration>");
            _pty = new BaseStationOnPty(Port, Router);
            Station = _pty.Station;
            Station.Execute("omb " + Omb + " 7.60");     // an OMB2 with firmware 7.60

            _current = this;
            // a lone trailing argument is skipped
            Window = Run(() => new MainWindow(new[] { "-udp", UdpPort.ToString(), "-soltimer" }));
            Run(Window.Show);
            Firmware();
            StartSol(new Version(1, 1));
        }

        /// <summary>A Sol Plus of the version powers on (in place of the one before).</summary>
        public void StartSol(Version version)
        {
            if (Sol != null) Sol.Stop();
            Sol = new SolStandIn.Handheld(Path.Combine(Dir, "sol"), SolSerial, UdpPort) { HardwareOptions = 0x01, Version = version };
            Sol.Start();
        }

        /// <summary>A Sol firmware archive 9.1.0.0 with the given payload in the firmware folder, made known to the engine.</summary>
        public string SolArchive(byte[] payload)
        {
            string folder = Path.Combine(global::EldaTor.EldaTor.getFirmwarePath(), "Sol");
            Directory.CreateDirectory(folder);
            string archive = Path.Combine(folder, "update_caesar_sol_9.1.0.0.tar.gz");
            using (ICSharpCode.SharpZipLib.Tar.TarOutputStream tar = new ICSharpCode.SharpZipLib.Tar.TarOutputStream(
                       new System.IO.Compression.GZipStream(File.Create(archive), System.IO.Compression.CompressionMode.Compress), System.Text.Encoding.ASCII))
            {
                byte[] version = System.Text.Encoding.ASCII.GetBytes("9.1.0.0\n");
                ICSharpCode.SharpZipLib.Tar.TarEntry entry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateTarEntry("om_version");
                entry.Size = version.Length;
                tar.PutNextEntry(entry);
                tar.Write(version, 0, version.Length);
                tar.CloseEntry();
                entry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateTarEntry("payload");
                entry.Size = payload.Length;
                tar.PutNextEntry(entry);
                tar.Write(payload, 0, payload.Length);
                tar.CloseEntry();
            }
            File.WriteAllBytes(Path.Combine(folder, "update_caesar_sol_9.1.0.0_1.sig"), new byte[] { 1, 2, 3 });
            global::EldaTor.HermesFWVersion.InitAvailableVersion(global::EldaTor.LibManager.EldaTorInstance.getHermesArchiveFileName(),
                                                                 global::EldaTor.LibManager.EldaTorInstance.getVersionInArchiveFilename());
            return archive;
        }

        /// <summary>Firmware 7.70 of 2 sectors for the OMB2 and one block for the Router2 (and its network 1.0 firmware), in a firmware folder of their own
        /// (the program ships them in its Firmwares folder: a TD145/5 OMB2 reads its file whenever its menu opens).</summary>
        private void Firmware()
        {
            string folder = Path.Combine(Dir, "firmware");
            byte[] file = new byte[128 * 3];
            file[8] = 1; file[10] = 2; file[12] = 0x10; file[128] = 0x22; file[129] = 0x10;
            Directory.CreateDirectory(Path.Combine(folder, "OMB_2"));
            Directory.CreateDirectory(Path.Combine(folder, "ROUTER2"));
            File.WriteAllBytes(Path.Combine(folder, "OMB_2", "router2.ver"), file);
            File.WriteAllBytes(Path.Combine(folder, "ROUTER2", "router_2.ver"), new byte[256]);
            Directory.CreateDirectory(Path.Combine(folder, "ROUTER2", "OMNet10"));
            File.WriteAllBytes(Path.Combine(folder, "ROUTER2", "OMNet10", "router_2.ver"), new byte[256]);
            File.WriteAllText(Path.Combine(folder, "nw_devices_versions.txt"), "OMB2:7.70" + Environment.NewLine + "Router2:3.05" + Environment.NewLine);
            global::EldaTor.EldaTor.setFirmwarePath(folder);
            global::EldaTor.ClassicFWUpdater._availableFirmwareVersions.Clear();
            string errors = null;
            global::EldaTor.ClassicFWUpdater.initAvailableFirmwareVersions(folder, ref errors);
        }

        private static Form UiThread()
        {
            Form ui = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                Application.ThreadException += (s, e) => _current?.Errors.Add(e.Exception);
                ui = new Form();
                IntPtr handle = ui.Handle;
                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ui);
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
                answer.Tick += (s, e) => AnswerMessageBoxes();
                answer.Start();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return ui;
        }

        private static void AnswerMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                _current?.Messages.Enqueue((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                Button answer = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Yes" || b.Text == "OK");
                if (answer != null) answer.PerformClick(); else box.Close();
            }
        }

        /// <summary>Runs the call on the UI thread and returns its result.</summary>
        public T Run<T>(Func<T> call)
        {
            return (T)_ui.Invoke(call);
        }

        public void Run(Action call)
        {
            _ui.Invoke(call);
        }

        /// <summary>Posts the call to the UI thread without waiting, for handlers that show a modal dialog.</summary>
        public void Later(Action call)
        {
            _ui.BeginInvoke(call);
        }

        public T Field<T>(string name)
        {
            return Field<T>(Window, name);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Does the step on the UI thread until the condition holds: a dialog's button does nothing until the
        /// dialog is on screen.</summary>
        public void Until(Action step, Func<bool> done)
        {
            Assert.True(Wait(() =>
            {
                if (!done()) Later(step);
                Thread.Sleep(400);
                return done();
            }));
        }

        /// <summary>Clicks a menu item as the user does: the drop-down opens (its items are enabled then, while every
        /// device is idle), then the item.</summary>
        public void Click(string menu, string item)
        {
            Action open = () => Open(menu, item);
            Assert.True(Wait(() => Run(() => { open(); return Field<ToolStripItem>(item).Enabled; })),
                        item + " stays disabled; open: " + Run(() => string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.Text))));
            Later(() =>
            {
                open();
                Field<ToolStripItem>(item).PerformClick();
            });
        }

        /// <summary>Opens the menu afresh, so that it enables its items for the devices' present state.</summary>
        private void Open(string menu, string item)
        {
            if (menu == item) return;
            Field<ToolStripDropDownItem>(menu).HideDropDown();
            Field<ToolStripDropDownItem>(menu).ShowDropDown();
        }

        /// <summary>Clicks the menu item until its job is seen done: a click while a device is busy does nothing.</summary>
        public void ClickUntil(string menu, string item, Func<bool> done)
        {
            Until(() =>
            {
                Open(menu, item);
                Field<ToolStripItem>(item).PerformClick();
            }, done);
        }

        /// <summary>The dialog the menu item shows. The item is clicked again while none is shown: a handler may skip a
        /// device that is just then in a check-alive round.</summary>
        public T Dialog<T>(string menu, string item) where T : Form
        {
            T dialog = null;
            for (int i = 0; i < 5 && dialog == null; i++)
            {
                Click(menu, item);
                Wait(() => (dialog = Run(() => Application.OpenForms.OfType<T>().LastOrDefault())) != null, 10);
            }
            Assert.NotNull(dialog);
            return dialog;
        }

        /// <summary>Clicks the item of the list's context menu once the menu, opened afresh, enables it.</summary>
        public void ClickContext(string list, string item)
        {
            ListViewBase view = Field<ListViewBase>(list);
            Func<ToolStripItem> open = () =>
            {
                view.ContextMenuStrip.Hide();
                view.ContextMenuStrip.Show(view, 5, 5);
                return view.ContextMenuStrip.Items[item];
            };
            Assert.True(Wait(() => Run(() => open().Enabled)), item + " stays disabled");
            // as the mouse clicks it: Mono's PerformClick does not raise the strip's ItemClicked
            Later(() => typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                                         .Invoke(view.ContextMenuStrip, new object[] { new ToolStripItemClickedEventArgs(open()) }));
        }

        /// <summary>Chooses the file in the open-file dialog once the window shows one, as typed into its file name box:
        /// first its folder (the dialog refuses any choice while it shows a folder that does not exist), then the file.</summary>
        public void Choose(string file)
        {
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            Form form = null;
            Assert.True(Wait(() => (form = Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible))) != null));
            FileDialog dialog = Field<FileDialog>(form, "owner");
            ComboBox name = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", hidden).GetValue(dialog);
            Button open = (Button)typeof(FileDialog).GetField("openSaveButton", hidden).GetValue(dialog);
            Run(() =>
            {
                name.Text = Path.GetDirectoryName(file);
                open.PerformClick();
            });
            Until(() =>
            {
                name.Text = file;
                open.PerformClick();
            }, () => !Run(() => form.Visible));
        }

        /// <summary>The list once it shows one device.</summary>
        internal ListViewBase Listed(string list)
        {
            ListViewBase view = Field<ListViewBase>(list);
            Assert.True(Wait(() => Run(() => view.Items.Count) == 1, 30), list + ": " + Run(() => view.Items.Count) + string.Join("|", Messages));
            return view;
        }

        /// <summary>The list's one device, or null.</summary>
        internal global::EldaTor.Device Shown(string list)
        {
            ListViewBase view = Field<ListViewBase>(list);
            return Run(() => view.Items.Count == 1 ? ((GuiDevice)view.Items[0].Tag)._device : null);
        }

        /// <summary>Runs the reconnecting job, then waits until the router and the Sol are listed again, ones of the new link.</summary>
        internal void Relisted(Action job)
        {
            Listed("lvOMRsOMTs");
            Listed("lvHandhelds");
            global::EldaTor.Device router = Shown("lvOMRsOMTs"), sol = Shown("lvHandhelds");
            job();
            Assert.True(Wait(() => (Shown("lvOMRsOMTs") ?? router) != router && (Shown("lvHandhelds") ?? sol) != sol, 30));
        }

        /// <summary>The list's device (its only one, or the one of that serial number), selected alone once it is in normal state.</summary>
        internal GuiDevice Selected(string list, int serial = 0)
        {
            ListViewBase view = serial == 0 ? Listed(list) : Field<ListViewBase>(list);
            GuiDevice device = null;
            Assert.True(Wait(() => (device = Run(() => view.Items.Cast<ListViewItem>().Select(i => (GuiDevice)i.Tag)
                                                               .FirstOrDefault(d => serial == 0 || d._device.Serialnumber == serial))) != null, 30), Run(() => string.Join(",", view.Items.Cast<ListViewItem>().Select(i => ((GuiDevice)i.Tag)._device.Serialnumber))));
            Assert.True(Wait(() => device._device.Status == global::EldaTor.Device.Stati.normal, 30), device._device.Status.ToString());
            Run(() => { foreach (ListViewItem item in view.Items) item.Selected = item.Tag == device; });
            return device;
        }

        /// <summary>Does the click once the router and the OMB are listed and idle, and waits until the router is flashed.</summary>
        internal void Flashed(Action click)
        {
            // by serial number: a router reset replaces the router's and the OMB's rows
            Selected("lvOMRsOMTs", Router);
            Selected("lvOMBs", Omb);
            click();
            Assert.True(Wait(() => Station.Devices[Router].FlashBlocks > 0 && !global::EldaTor.LibManager.EldaTorInstance.NetworkUpdateRunning, 60),
                        string.Join("|", Messages));
        }

        public static bool Wait(Func<bool> condition, int seconds = 20)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        public void Dispose()
        {
            Sol.Stop();
            // open dialogs first; closing is refused while a device prevents shutdown
            Wait(() => Run(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != _ui && f != Window).ToList())
                    form.Close();
                if (!Window.IsDisposed) Window.Close();
                return Window.IsDisposed;
            }), 60);
            _current = null;
            global::EldaTor.LibManager.EldaTorInstance.ForceUDPPortForTest = -1;
            global::EldaTor.LibManager.EldaTorInstance.ComPort = global::EldaTor.EldaTor.NULLCOMPORT;
            _pty.Dispose();
            if (_savedConfig != null) File.WriteAllText(_configPath, _savedConfig); else File.Delete(_configPath);
            global::EldaTor.ClassicFWUpdater._availableFirmwareVersions.Clear();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>Each class of window tests gets a window of its own.</summary>
    public abstract class WindowTests : IClassFixture<MainWindowOnStandIns>
    {
        protected readonly MainWindowOnStandIns _app;

        protected WindowTests(MainWindowOnStandIns app)
        {
            _app = app;
        }
    }

    [Collection("Driver")]
    public class GuiJobTests : WindowTests
    {
        public GuiJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void DevicesOfTheRadioAndTheNetworkAreListed()
        {
            _app.Listed("lvOMBs");
            _app.Listed("lvOMRsOMTs");
            ListViewBase handhelds = _app.Listed("lvHandhelds");
            Assert.Contains(_app.SolSerial.ToString(), _app.Run(() => handhelds.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToList()));
            // an OMT on the router's bus is listed beside the router, and its row goes when it is gone
            int omt = _app.Router - 2000;
            _app.Station.Execute("omt " + omt);
            Assert.Equal(global::EldaTor.DeviceTerminal.BusTypes.Slave, ((global::EldaTor.DeviceTerminal)_app.Selected("lvOMRsOMTs", omt)._device).BusType);
            // the OMB that understands the 0x8E request is an OMB2, the router an RS232 Router2
            Assert.Equal(global::EldaTor.Device.DeviceType.OMB_2, _app.Selected("lvOMBs")._device.Devicetype);
            Assert.Contains(_app.Station.ReceivedFor(_app.Omb), t => t.Data.SequenceEqual(new byte[] { 0x8E }));
            Assert.Same(_app.Selected("lvOMRsOMTs", _app.Router)._device, global::EldaTor.EldaTor.Rs232Device);
            _app.Station.Execute("drop " + omt);
            _app.Listed("lvOMRsOMTs");
            Assert.Empty(_app.Errors);
        }

        [Fact]
        public void HandheldStatusAndSetupAreShownFromTheMobileMenu()
        {
            // each dialog is closed once the Sol is back in normal state, as the window then enables its menus again
            GuiDevice sol = _app.Selected("lvHandhelds");
            StatusForm status = _app.Dialog<StatusForm>("mnuMobileDevices", "mnuMobileRequestStatus");
            ListView lines = MainWindowOnStandIns.Field<ListView>(status, "lvStatus");
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Run(() => lines.Items.Count > 1) && sol._device.Status == global::EldaTor.Device.Stati.normal));
            Assert.True(_app.Run(() => lines.Items.Cast<ListViewItem>().Any(i => i.Text == "Serial" && i.SubItems[1].Text == _app.SolSerial.ToString())));
            _app.Run(status.Close);
            Assert.True(((global::EldaTor.DeviceHermes)sol._device).CheckAlive);     // the keep-alive watches the Sol again

            Directory.CreateDirectory(Path.Combine(_app.Dir, "sol", "system"));
            File.WriteAllText(Path.Combine(_app.Dir, "sol", "system", "hermes_setup.ini"), "DHCP=true\nPort=25000\nTiltFlipScreen=False\n" +
                              "TiltStandbyUp=False\nTiltStandbyDown=False\nTimeoutPowerOff=60\nTimeoutBacklight=10\n");
            SetupForm setup = _app.Dialog<SetupForm>("mnuMobileDevices", "mnuMobileRequestSetup");
            Label state = MainWindowOnStandIns.Field<Label>(setup, "lblState");
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Run(() => state.Text) == ResourcesLocalized.ready_for_editing && sol._device.Status == global::EldaTor.Device.Stati.normal));
            // an edited entry is saved: the Sol restarts with it, its other lines kept
            object config = MainWindowOnStandIns.Field<object>(setup, "_config");
            int session = _app.Sol.SessionId;
            _app.Run(() =>
            {
                config.GetType().GetProperty("PowerOffTimeout").SetValue(config, 30);
                typeof(SetupForm).GetMethod("btnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(setup, new object[] { null, EventArgs.Empty });
            });
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Sol.SessionId != session && sol._device.Status == global::EldaTor.Device.Stati.normal));
            string ini = File.ReadAllText(Path.Combine(_app.Dir, "sol", "system", "hermes_setup.ini"));
            Assert.Contains("TimeoutPowerOff=30", ini);
            Assert.Contains("TiltStandbyUp=False", ini);

            setup = _app.Dialog<SetupForm>("mnuTools", "mnuToolsHHTSetup");
            state = MainWindowOnStandIns.Field<Label>(setup, "lblState");
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Run(() => state.Text) == ResourcesLocalized.ready_for_editing && sol._device.Status == global::EldaTor.Device.Stati.normal));
            _app.Run(setup.Close);
        }

        [Fact]
        public void TheSolsLogFilesArriveInTheDocumentsFolder()
        {
            Directory.CreateDirectory(Path.Combine(_app.Dir, "sol", "log"));
            File.WriteAllText(Path.Combine(_app.Dir, "sol", "log", "app.log"), "started");
            // a 1.1 Sol hands its files one by one, a 2.0 Sol its logs zipped; the program adds the Sol's status either way
            Dictionary<string, string> files = Logs();
            Assert.Equal("started", files["log/app.log"]);
            Assert.Contains("Version=1.1", files["status.txt"]);
            _app.StartSol(new Version(2, 0));
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Shown("lvHandhelds")?.Version == "2.0", 30));
            Dictionary<string, string> zipped = Logs();
            Assert.Equal("started", zipped["app.log"]);
            Assert.Contains("Version=2.0", zipped["status.txt"]);
        }

        /// <summary>The entries and texts of the log archive that the Sol's log download leaves in a new folder (then deleted).</summary>
        private Dictionary<string, string> Logs()
        {
            string[] before = Directory.GetDirectories(Support.SystemCenterInMyDocuments, "HERMES_" + _app.SolSerial + "_*"), folders = null;
            File.WriteAllText(Path.Combine(_app.Dir, "sol", "om_version"), _app.Sol.Version.ToString());     // a Sol's top folder holds its version file
            GuiDevice sol = _app.Selected("lvHandhelds");
            _app.ClickUntil("mnuMobileDevices", "mnuMobileRequestLogfiles",
                            () => (folders = Directory.GetDirectories(Support.SystemCenterInMyDocuments, "HERMES_" + _app.SolSerial + "_*").Except(before).ToArray())
                                  .Any(f => File.Exists(Path.Combine(f, "logfile.zip"))) && sol._device.Status == global::EldaTor.Device.Stati.normal);
            Dictionary<string, string> entries;
            using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(folders.Single(), "logfile.zip")))
                entries = zip.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd());
            Directory.Delete(folders.Single(), true);
            return entries;
        }

        [Fact]
        public void TheBeltPrinterImagesGoToTheSol()
        {
            _app.Selected("lvHandhelds");
            string images = Path.Combine(_app.Dir, "sol", "system", "beltprinter");
            _app.ClickUntil("mnuMobileDevices", "mnuMobileUpdateBeltprinterImages",
                            () => File.Exists(Path.Combine(images, "PrinterImageA")) && File.Exists(Path.Combine(images, "PrinterImageB"))
                                  && File.ReadAllBytes(global::EldaTor.EldaTor.printerImageB).SequenceEqual(File.ReadAllBytes(Path.Combine(images, "PrinterImageB"))));
        }

        [Fact]
        public void TheOmbMenuChangesTheChannelAndRunsTheCableTest()
        {
            _app.Selected("lvOMBs");
            DialogChangeChannel channels = _app.Dialog<DialogChangeChannel>("mnuOMB", "mnuOMBChangeChannel");
            _app.Run(() => channels.Controls.OfType<Button>().First(b => b.Text == "5").PerformClick());
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Station.Devices[_app.Omb].Channel == 5));

            _app.Selected("lvOMBs");
            string passed = string.Format(ResourcesLocalized.OmanGui_04, _app.Omb);
            _app.ClickUntil("mnuOMB", "mnuOMBCabletest", () => _app.Messages.Any(m => m.Contains(passed)));
        }

        [Fact]
        public void TheOmbOptionsRefuseALicenceKeyWithAWrongChecksumAndSendARightOne()
        {
            _app.Selected("lvOMBs");
            OMB2OptionsForm options = _app.Dialog<OMB2OptionsForm>("mnuOMB", "mnuOMBOptions");
            LicenseKeyTextBox key = MainWindowOnStandIns.Field<LicenseKeyTextBox>(options, "tbLicenseKey");
            _app.Until(() =>
            {
                key.Text = "0123456789ABCDEF0000";
                MainWindowOnStandIns.Field<Button>(options, "btnOK").PerformClick();
            }, () => _app.Messages.Contains("License number is invalid"));
            Assert.True(_app.Run(() => options.Visible));

            // leaving the box, the user is shown the checksum the key should have; with it the key goes to the OMB,
            // which takes it and restarts, and the program finds it anew in normal state
            string hint = _app.Run(() =>
            {
                typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(key, new object[] { EventArgs.Empty });
                return key.ErrorProvider.GetError(key);
            });
            _app.Run(() =>
            {
                key.Text = "0123456789ABCDEF" + hint.Substring(hint.Length - 4);
                MainWindowOnStandIns.Field<Button>(options, "btnOK").PerformClick();
            });
            Assert.False(_app.Run(() => options.Visible));
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Station.Devices[_app.Omb].LicenceKey != null));
            Assert.Equal(key.ToByteArray("0123456789ABCDEF"), _app.Station.Devices[_app.Omb].LicenceKey);
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Shown("lvOMBs")?.Status == global::EldaTor.Device.Stati.normal, 30));
            _app.Selected("lvOMBs");
            _app.Run(_app.Dialog<OMB2OptionsForm>("mnuOMB", "mnuOMBOptions").Close);
        }

        [Fact]
        public void AboutAndTheAvailableFirmwareAreShown()
        {
            _app.Run(_app.Dialog<AboutDialog>("mnuHelp", "mnuHelpAbout").Close);
            _app.Run(_app.Dialog<AvailableFirmware>("mnuFirmware", "mnuFirmware").Close);
        }

        [Fact]
        public void TheOptionsTabsChoicesAreSavedAndGivenToTheEngine()
        {
            ComboBox pages = _app.Field<ComboBox>("cmbCodepage");
            string chosen = _app.Run(() =>
            {
                pages.SelectedIndex = (pages.SelectedIndex + 1) % pages.Items.Count;
                return pages.SelectedItem.ToString();
            });
            string menucard = _app.Chosen("card.bly");
            File.WriteAllText(menucard, "menu");
            _app.Run(() => _app.Field<TabControl>("tabOmanGui").SelectedTab = _app.Field<TabPage>("tpOptions"));
            _app.Later(_app.Field<Button>("btnBrowseMenucard").PerformClick);
            _app.Choose(menucard);
            try
            {
                _app.Run(() =>
                {
                    _app.Field<RadioButton>("radioUploadMenucard").Checked = true;
                    _app.Field<CheckBox>("chkForceFirmware").Checked = true;
                    _app.Field<CheckBox>("chkExtendedRangeCheck").Checked = true;
                });
                Assert.Equal(global::EldaTor.ClassicFWUpdater.UploadEntities.Menucard, global::EldaTor.ClassicFWUpdater.UploadEntity);
                Assert.Equal(menucard, global::EldaTor.ClassicFWUpdater.BLYFileName);
                Assert.True(global::EldaTor.EldaTor.isFirmwareUpdateForceMode());
                Assert.True(global::EldaTor.LibManager.EldaTorInstance.DoExtendedRangeCheck);
            }
            finally
            {
                _app.Run(() =>
                {
                    _app.Field<RadioButton>("radioUploadFirmware").Checked = true;
                    _app.Field<CheckBox>("chkForceFirmware").Checked = false;
                    _app.Field<CheckBox>("chkExtendedRangeCheck").Checked = false;
                });
            }
            ConfigData saved = new ConfigData();
            Assert.True(saved.Read());
            Assert.Equal(new ResourcesSupport().StringToCodepage(chosen).ToString(), saved.CodePage);
            Assert.Equal(saved.CodePage, global::EldaTor.LibManager.EldaTorInstance.Codepage.ToString());
            Assert.Equal(menucard, saved.MenuCard);
        }

        [Fact]
        public void ALoadedBeltPrinterImageReplacesTheImageAndTheOldOneIsKept()
        {
            string image = global::EldaTor.EldaTor.printerImageA, backup = image + ".save";
            byte[] before = File.ReadAllBytes(image), backupBefore = File.Exists(backup) ? File.ReadAllBytes(backup) : null;
            string chosen = _app.Chosen("image.bits");
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(100, 20, System.Drawing.Imaging.PixelFormat.Format1bppIndexed))
                bitmap.Save(chosen, System.Drawing.Imaging.ImageFormat.Bmp);
            _app.Run(() => _app.Field<TabControl>("tabOmanGui").SelectedTab = _app.Field<TabPage>("tpBeltprinterImages"));
            try
            {
                _app.Later(_app.Field<Button>("btnLoadBeltprinterImageA").PerformClick);
                _app.Choose(chosen);
                Assert.Equal(File.ReadAllBytes(chosen), File.ReadAllBytes(image));
                Assert.Equal(before, File.ReadAllBytes(backup));
            }
            finally
            {
                File.WriteAllBytes(image, before);
                if (backupBefore != null) File.WriteAllBytes(backup, backupBefore); else File.Delete(backup);
            }
        }

        [Fact]
        public void OpenLogFolderAndHelpContentsStartTheFileBrowserAndTheHelpViewer()
        {
            // the stand-in (stubs/Tools) is explorer.exe in the current folder, as beside the program; Mono hands the
            // help file to the viewer that MONO_HELP_VIEWER names
            Func<string, int> started = arguments =>
            {
                string process = null;
                Assert.True(MainWindowOnStandIns.Wait(() => (process = Directory.GetDirectories("/proc").FirstOrDefault(p =>
                {
                    try { return File.ReadAllText(Path.Combine(p, "cmdline")).Contains("explorer.exe\0" + arguments); }
                    catch (IOException) { return false; }
                    catch (UnauthorizedAccessException) { return false; }
                })) != null));
                return int.Parse(Path.GetFileName(process));
            };
            _app.Click("mnuFile", "mnuFileOpenLogFolder");
            Process.GetProcessById(started(Support.SystemCenterInMyDocuments)).Kill();

            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "explorer.exe"));
            try
            {
                _app.Click("mnuHelp", "mnuHelpContents");
                Process.GetProcessById(started(Path.Combine(Application.StartupPath, "OnlineHelpSystemCenter.chm"))).Kill();
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", null);
            }
        }

        [Fact]
        public void AnArgumentThatDoesNotParseDropsTheRest()
        {
            FieldInfo interval = typeof(global::EldaTor.DeviceHermes).GetField("_keepAliveTimerInterval", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = interval.GetValue(null);
            try
            {
                _app.Run(() => new MainWindow(new[] { "-soltimer", "7", "-udp", "x", "-soltimer", "9" }).Dispose());
                Assert.Equal(7000, interval.GetValue(null));
            }
            finally
            {
                interval.SetValue(null, saved);
            }
        }

        [Fact]
        public void ABeltPrinterImageOtherThanOneBitAndAtMost384PixelsWideIsRefused()
        {
            MethodInfo check = typeof(MainWindow).GetMethod("CheckBeltprinterImage", BindingFlags.NonPublic | BindingFlags.Instance);
            string colour = Path.Combine(_app.Dir, "colour.bmp"), wide = Path.Combine(_app.Dir, "wide.bmp");
            using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(10, 10))
                image.Save(colour, System.Drawing.Imaging.ImageFormat.Bmp);
            using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(400, 10, System.Drawing.Imaging.PixelFormat.Format1bppIndexed))
                image.Save(wide, System.Drawing.Imaging.ImageFormat.Bmp);
            object[] args = { colour, null };
            Assert.False((bool)check.Invoke(_app.Window, args));
            Assert.Contains(ResourcesLocalized.bpimage_pixelformat, (string)args[1]);
            args = new object[] { wide, null };
            Assert.False((bool)check.Invoke(_app.Window, args));
            Assert.Equal(string.Format(ResourcesLocalized.bpimage_width, 384), ((string)args[1]).Trim());
            args = new object[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmwares", "DefaultPrinterImage1.bmp"), null };
            Assert.True((bool)check.Invoke(_app.Window, args));
        }
    }

    // The jobs that drop and rebuild the link get a window of their own.
    [Collection("Driver")]
    public class GuiReconnectJobTests : WindowTests
    {
        public GuiReconnectJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void TheHostPortRefusesEmptyAndInvalidPortsAndReconnectsOnAValidOne()
        {
            ChangeHostPort dialog = _app.Dialog<ChangeHostPort>("tssbHostPort", "tssbHostPort");
            foreach (string[] wrong in new[] { new[] { "", ResourcesLocalized.port_invalid1 }, new[] { "70000", string.Format(ResourcesLocalized.port_invalid2, 1, 65535) } })
            {
                _app.Until(() =>
                {
                    MainWindowOnStandIns.Field<TextBox>(dialog, "tbHostPort").Text = wrong[0];
                    MainWindowOnStandIns.Field<Button>(dialog, "btnOK").PerformClick();
                }, () => _app.Messages.Contains(wrong[1]));
            }
            // -udp keeps the link on the test's port: the devices come back after the reconnect
            _app.Relisted(() => _app.Run(() =>
            {
                MainWindowOnStandIns.Field<TextBox>(dialog, "tbHostPort").Text = "2";
                MainWindowOnStandIns.Field<Button>(dialog, "btnOK").PerformClick();
            }));
            Assert.EndsWith(":2", _app.Run(() => _app.Field<ToolStripSplitButton>("tssbHostPort").Text));
        }

        [Fact]
        public void ChoosingTheComPortReconnects()
        {
            _app.Relisted(() => _app.Later(() =>
            {
                ToolStripDropDownItem ports = _app.Field<ToolStripDropDownItem>("dropDownComPort");
                ports.ShowDropDown();
                ports.DropDownItems.Cast<ToolStripItem>().First(p => p.Text == "/dev/ttyUSB98").PerformClick();
            }));
            Assert.Equal("/dev/ttyUSB98", _app.Run(() => _app.Field<ToolStripDropDownItem>("dropDownComPort").Text));
        }

        [Fact]
        public void TheLinkComesBackWhenTheRescueToolCannotStart()
        {
            // The test host is not DordaDex.exe, so no tool stands beside it (the tool's own start: README).
            _app.Relisted(() => _app.Click("mnuTools", "mnuToolsOmanRescue"));
            Assert.Contains("Sorry, could not start the Oman Rescue!", _app.Messages);
        }
    }

    // The OMB and OMR/OMT menus' firmware jobs (UpgradeManager, UpgradeExecutor) flash the devices of a window of their own.
    [Collection("Driver")]
    public class GuiFirmwareJobTests : WindowTests
    {
        public GuiFirmwareJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void TheSolFirmwareUpgradeUploadsTheArchive()
        {
            string archive = _app.SolArchive(new byte[0]);
            _app.Selected("lvHandhelds");
            _app.ClickUntil("mnuMobileDevices", "mnuMobileUpgradeFirmware", () => _app.Sol.UpdatePath == "update");
            Assert.Equal(File.ReadAllBytes(archive), File.ReadAllBytes(Path.Combine(_app.Dir, "sol", "update")));
            // the signature follows the archive
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(_app.Dir, "sol", "update.sig")));
        }

        [Fact]
        public void TheNetworkUpdateFlashesTheOmbAndTheRouter()
        {
            _app.Selected("lvOMRsOMTs");
            _app.Selected("lvOMBs");
            // a device whose firmware file is missing is named before the update
            string router2 = Path.Combine(global::EldaTor.EldaTor.getFirmwarePath(), "ROUTER2", "router_2.ver");
            File.Move(router2, router2 + ".away");
            Assert.Equal(_app.Router, global::EldaTor.LibManager.EldaTorInstance.CheckNetworkupdate().Serialnumber);
            File.Move(router2 + ".away", router2);
            int omb = _app.Station.Devices[_app.Omb].FlashBlocks, ombBlocksBeforeTheRouters = -1;
            _app.Station.TelegramReceived += t => { if (t.SerialNumber == _app.Router && t.Data.Length > 0 && t.Data[0] == 0x80 && ombBlocksBeforeTheRouters < 0) ombBlocksBeforeTheRouters = _app.Station.Devices[_app.Omb].FlashBlocks; };
            _app.ClickUntil("mnuOMRAndOMT", "mnuOMRAndOMTNetworkupdate", () => _app.Station.Devices[_app.Router].FlashBlocks == 3);
            Assert.True(MainWindowOnStandIns.Wait(() => !global::EldaTor.LibManager.EldaTorInstance.NetworkUpdateRunning));
            Assert.Equal(omb + 3, _app.Station.Devices[_app.Omb].FlashBlocks);
            Assert.Equal(omb + 3, ombBlocksBeforeTheRouters);              // the RS232 router comes last
        }
    }

    // The OMB's flash ends in its restart with the new version: a window of its own.
    [Collection("Driver")]
    public class GuiOmbFirmwareJobTests : WindowTests
    {
        public GuiOmbFirmwareJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void TheOmbFirmwareUpgradeSendsEveryBlock()
        {
            _app.Selected("lvOMBs");
            int blocks = _app.Station.Devices[_app.Omb].FlashBlocks;
            _app.Station.Execute("version " + _app.Omb + " 7.70");     // the version the OMB runs once it restarts with the new firmware
            _app.ClickUntil("mnuOMB", "mnuOMBUpgradeFirmware", () => _app.Station.Devices[_app.Omb].FlashBlocks == blocks + 3);
            Assert.True(MainWindowOnStandIns.Wait(() => !global::EldaTor.LibManager.EldaTorInstance.NetworkUpdateRunning));
            // the program shows 0.00 until it identifies the restarted OMB anew
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Shown("lvOMBs")?.Version == "7.70", 30), _app.Shown("lvOMBs")?.Version);
            // back within the ten seconds after it left, its row stays
            Thread.Sleep(11000);
            Assert.Equal("7.70", _app.Shown("lvOMBs")?.Version);
        }
    }

    // The router's firmware jobs reset the router and with it the radio link: each job a window of its own.
    [Collection("Driver")]
    public class GuiRouterJobTests : WindowTests
    {
        public GuiRouterJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void TheRouterIsFlashedFromItsMenu()
        {
            _app.Flashed(() => _app.Click("mnuOMRAndOMT", "mnuOMRAndOMTUpgradeFirmware"));
        }
    }

    [Collection("Driver")]
    public class GuiRouterDowngradeJobTests : WindowTests
    {
        public GuiRouterDowngradeJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void TheRoutersContextMenuLoadsTheNetwork10FirmwareAfterAskingAndSaysWhenItsFileIsMissing()
        {
            string net10 = Path.Combine(global::EldaTor.EldaTor.getFirmwarePath(), "ROUTER2", "OMNet10", "router_2.ver");
            File.Move(net10, net10 + ".away");
            _app.Selected("lvOMRsOMTs", _app.Router);
            _app.ClickContext("lvOMRsOMTs", "ctxOMRsOMTsDowngradeFirmware");
            string notFound = ResourcesLocalized.fwfile_notfound.Substring(0, ResourcesLocalized.fwfile_notfound.IndexOf("{0}"));
            // the message with the reason, and the router is left as it was
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Messages.Any(m => m.StartsWith(notFound) && m.Contains(Environment.NewLine))), string.Join("|", _app.Messages));
            Assert.Equal(0, _app.Station.Devices[_app.Router].FlashBlocks);
            File.Move(net10 + ".away", net10);
            _app.Flashed(() => _app.ClickContext("lvOMRsOMTs", "ctxOMRsOMTsDowngradeFirmware"));
            Assert.Contains(ResourcesLocalized.upgrade_message_7, _app.Messages);
        }
    }

    [Collection("Driver")]
    public class GuiAutoConfigurationJobTests : WindowTests
    {
        public GuiAutoConfigurationJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void TheAutoConfigurationUpgradesTheRouterOnNetwork10AfterAsking()
        {
            // the Router2 3.01 is on network 1.0 and no legacy device is on the network: the repair (answered Yes) upgrades it
            _app.Flashed(() => _app.Click("mnuOMRAndOMT", "mnuAutoConfiguration"));
            Assert.Contains(ResourcesLocalized.upgrade_message_9, _app.Messages);
        }
    }

    public sealed class MainWindowCheckingTheNetwork : MainWindowOnStandIns
    {
        public MainWindowCheckingTheNetwork() : base(1)
        {
        }
    }

    // The network check that the window starts by itself a second after the network devices are found.
    [Collection("Driver")]
    public class GuiNetworkCheckJobTests : IClassFixture<MainWindowCheckingTheNetwork>
    {
        private readonly MainWindowOnStandIns _app;

        public GuiNetworkCheckJobTests(MainWindowCheckingTheNetwork app)
        {
            _app = app;
        }

        [Fact]
        public void TheNetworkCheckAsksAndUpgradesTheRouterOnNetwork10ByItself()
        {
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Station.Devices[_app.Router].FlashBlocks > 0, 60), string.Join("|", _app.Messages));
            // the router comes back with network 1.1 firmware, so the next check has nothing to do
            _app.Station.Devices[_app.Router].Major = 21;
            _app.Station.Devices[_app.Router].Minor = 12;
            Assert.True(MainWindowOnStandIns.Wait(() => !global::EldaTor.LibManager.EldaTorInstance.NetworkUpdateRunning, 60));
            Assert.Contains(ResourcesLocalized.upgrade_message_9, _app.Messages);
        }
    }

    // An emulated handheld (stubs/Rubicon on port 7005 at 127.0.0.1, the address the base station gives for it) beside the Sol.
    [Collection("Driver")]
    public class GuiRubiconJobTests : WindowTests
    {
        private const int Max = 1241;

        public GuiRubiconJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void TheEmulatedHandheldGetsItsFirmwareAndTheExportedMenucard()
        {
            string device = Path.Combine(_app.Dir, "rubicon"), folder = Path.Combine(global::EldaTor.EldaTor.getFirmwarePath(), "Galvonia7");
            Directory.CreateDirectory(folder);
            string zip = Path.Combine(folder, "a.zip");
            // the highest version of the folder's zips goes; a file that is no zip is passed over
            foreach (string version in new[] { "7.1.10.0", "7.1.9.0" })
                using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(version == "7.1.10.0" ? zip : Path.Combine(folder, "b.zip"), System.IO.Compression.ZipArchiveMode.Create))
                using (StreamWriter entry = new StreamWriter(archive.CreateEntry("system/build.prop").Open()))
                    entry.Write("ro.build.version=" + version + "\n");
            File.WriteAllText(Path.Combine(folder, "c.zip"), "no zip");
            RubiconStandIn.Handheld rubicon = new RubiconStandIn.Handheld(device, "1.0.0.0");
            rubicon.Start();
            try
            {
                _app.Listed("lvOMBs");     // the radio link is up
                _app.Station.Execute("max " + Max + " 127.0.0.1");
                _app.Selected("lvHandhelds", Max);
                FileInfo firmware = new FileInfo(Path.Combine(device, "data", "incoming", "firmware.zip"));
                _app.ClickUntil("mnuMobileDevices", "mnuMobileUpgradeFirmware", () => { firmware.Refresh(); return firmware.Exists && firmware.Length == new FileInfo(zip).Length; });
                Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(firmware.FullName));
                // the belt-printer images go under /sdcard
                string images = Path.Combine(device, "sdcard");
                _app.Selected("lvHandhelds", Max);
                _app.ClickUntil("mnuMobileDevices", "mnuMobileUpdateBeltprinterImages", () => File.Exists(Path.Combine(images, "PrinterImageA")) && File.Exists(Path.Combine(images, "PrinterImageB")));
                Assert.Equal(File.ReadAllBytes(global::EldaTor.EldaTor.printerImageA), File.ReadAllBytes(Path.Combine(images, "PrinterImageA")));

                // the converter (stubs/OrdermenuExport) makes the menucard of the chosen layout
                string layout = _app.Chosen("card.lay");
                File.WriteAllText(layout, "layout");
                GuiDevice max = _app.Selected("lvHandhelds", Max);
                _app.Click("mnuMobileDevices", "mnuMobileExportMenucard");
                _app.Choose(layout);
                Assert.True(MainWindowOnStandIns.Wait(() => File.Exists(Path.Combine(device, "sdcard", "menucard.mem"))));
                // and the handheld is free again (the window can close)
                Assert.True(MainWindowOnStandIns.Wait(() => max._device.Status == global::EldaTor.Device.Stati.normal));
            }
            finally
            {
                rubicon.Stop();
            }
        }
    }

    // A log download cut short gets a window of its own.
    [Collection("Driver")]
    public class GuiAbortJobTests : WindowTests
    {
        public GuiAbortJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void AnAbortedLogDownloadFreesTheSolAndKeepsNoFolder()
        {
            Directory.CreateDirectory(Path.Combine(_app.Dir, "sol", "log"));
            byte[] log = new byte[16 << 20];
            new Random(1).NextBytes(log);
            File.WriteAllBytes(Path.Combine(_app.Dir, "sol", "log", "big.log"), log);
            string[] before = Directory.GetDirectories(Support.SystemCenterInMyDocuments, "HERMES_" + _app.SolSerial + "_*");
            GuiDevice sol = _app.Selected("lvHandhelds");
            _app.Click("mnuMobileDevices", "mnuMobileRequestLogfiles");
            Assert.True(MainWindowOnStandIns.Wait(() => sol._device.Status == global::EldaTor.Device.Stati.logfile_downloading));
            _app.Click("mnuMobileDevices", "mnuMobileAbortDownloadLogfiles");
            Assert.True(MainWindowOnStandIns.Wait(() => sol._device.Status == global::EldaTor.Device.Stati.normal), sol._device.Status.ToString());
            // and stays so: the listing under way ends as aborted, not timed out
            Assert.False(MainWindowOnStandIns.Wait(() => sol._device.Status != global::EldaTor.Device.Stati.normal, 2), sol._device.Status.ToString());
            Assert.Empty(Directory.GetDirectories(Support.SystemCenterInMyDocuments, "HERMES_" + _app.SolSerial + "_*").Except(before)
                                  .Where(f => Directory.GetFiles(f, "big.log", SearchOption.AllDirectories).Length > 0));
        }

        [Fact]
        public void ALogDownloadThatTheSolStopsAnsweringTimesOut()
        {
            _app.StartSol(new Version(2, 0));
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Shown("lvHandhelds")?.Version == "2.0", 30));
            Directory.CreateDirectory(Path.Combine(_app.Dir, "sol", "log"));
            byte[] log = new byte[16 << 20];
            new Random(3).NextBytes(log);
            File.WriteAllBytes(Path.Combine(_app.Dir, "sol", "log", "big.log"), log);
            GuiDevice sol = _app.Selected("lvHandhelds");
            _app.Click("mnuMobileDevices", "mnuMobileRequestLogfiles");
            Assert.True(MainWindowOnStandIns.Wait(() => sol._device.Status == global::EldaTor.Device.Stati.logfile_downloading));
            _app.Sol.Stop();
            Assert.True(MainWindowOnStandIns.Wait(() => sol._device.Status == global::EldaTor.Device.Stati.timeout_retry, 30), sol._device.Status.ToString());
            File.Delete(Path.Combine(_app.Dir, "sol", "log", "big.log"));
            _app.StartSol(new Version(1, 1));
        }

        [Fact]
        public void AnUpgradeThatTheSolStopsAnsweringTimesOut()
        {
            byte[] payload = new byte[16 << 20];
            new Random(4).NextBytes(payload);
            _app.SolArchive(payload);
            GuiDevice sol = _app.Selected("lvHandhelds");
            _app.Click("mnuMobileDevices", "mnuMobileUpgradeFirmware");
            Assert.True(MainWindowOnStandIns.Wait(() => sol._device.Status == global::EldaTor.Device.Stati.FW_updating));
            _app.Sol.Stop();
            // the upload ends on its watchdog, before the keep-alive misses the Sol
            Assert.True(MainWindowOnStandIns.Wait(() => sol._device.Status == global::EldaTor.Device.Stati.normal, 40), sol._device.Status.ToString());
            _app.StartSol(new Version(1, 1));
        }

        [Fact]
        public void AnAbortedFirmwareUpgradeStopsTheUpload()
        {
            byte[] payload = new byte[16 << 20];
            new Random(2).NextBytes(payload);
            string archive = _app.SolArchive(payload);
            GuiDevice sol = _app.Selected("lvHandhelds");
            _app.Click("mnuMobileDevices", "mnuMobileUpgradeFirmware");
            Assert.True(MainWindowOnStandIns.Wait(() => sol._device.Status == global::EldaTor.Device.Stati.FW_updating));
            _app.Click("mnuMobileDevices", "mnuMobileAbortUpgradingFirmware");
            Assert.True(MainWindowOnStandIns.Wait(() => sol._device.Status != global::EldaTor.Device.Stati.FW_updating), sol._device.Status.ToString());
            Assert.Null(_app.Sol.UpdatePath);
            Assert.True(new FileInfo(Path.Combine(_app.Dir, "sol", "update")).Length < new FileInfo(archive).Length);
        }
    }

    [Collection("Driver")]
    public class GuiExitJobTests : WindowTests
    {
        public GuiExitJobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void FileExitClosesTheWindowAndSavesItsBoundsAndEndsTheSolsThread()
        {
            _app.Listed("lvOMBs");
            Thread solEvents = (Thread)typeof(GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice).GetField("_eventThread", BindingFlags.NonPublic | BindingFlags.Instance)
                                                                                           .GetValue(_app.Selected("lvHandhelds")._device.IDevice);
            System.Drawing.Rectangle bounds = _app.Run(() => _app.Window.Bounds);
            _app.Click("mnuFile", "mnuFileExit");
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Run(() => _app.Window.IsDisposed)));
            ConfigData saved = new ConfigData();
            Assert.True(saved.Read());
            Assert.Equal(bounds, saved.FormBounds);
            // a foreground thread: while it runs, the program does not end
            Assert.True(MainWindowOnStandIns.Wait(() => !solEvents.IsAlive, 10));
        }
    }

    [Collection("Driver")]
    public class GuiRs232JobTests : WindowTests
    {
        public GuiRs232JobTests(MainWindowOnStandIns app) : base(app)
        {
        }

        [Fact]
        public void TheRs232DialogClosesWhenTheRouterAnswersAgainAndLeavesTheWindowEnabled()
        {
            _app.Selected("lvOMRsOMTs");
            _app.Station.Devices[_app.Router].Silent = true;
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Run(() => Application.OpenForms.OfType<DialogRS232CommunicationError>().Any()), 90));
            Assert.False(_app.Run(() => _app.Window.Enabled));
            _app.Station.Devices[_app.Router].Silent = false;
            Assert.True(MainWindowOnStandIns.Wait(() => _app.Run(() => !Application.OpenForms.OfType<DialogRS232CommunicationError>().Any()), 60));
            Assert.True(_app.Run(() => _app.Window.Enabled));
        }
    }
}
