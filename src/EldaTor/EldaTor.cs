/*
 * Wraps a device driver facade: it opens a connection from serial-port and UDP settings, turns the
 * driver's new-device, removal and power-on notifications into local Device objects, and
 * republishes them through its own events. Routers go into _detectedOMBs, where the first one
 * reported becomes the RS232 device and later ones join the static RS485 list; handhelds, Sol
 * units and RF printer stations go into _devicelist. Connecting has to happen first, because it
 * attaches the device handlers and creates the config that CheckNetworkInspection writes to. It
 * also finds firmware under the firmware path and picks the highest-versioned archives. The router
 * roles, firmware path and settings table are static, and static helpers reach the live object
 * through LibManager.EldaTorInstance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Utils;
using System.IO;
using AlroVo;
using System.IO.Ports;
using System.Reflection;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using System.Text.RegularExpressions;
using EldaTor.States.Max;
using EldaTor.States;
using EldaTor.States.Leo2;
using EldaTor.States.Don;
using EldaTor.States.Hermes;
using ICSharpCode.SharpZipLib.Zip;

namespace EldaTor
{
    public class EldaTor
    {

        private bool _mcDownloaderMode = false;
        private bool _doExtendedRangeCheck = false;

        public bool MCDownloaderMode
        {
            get { return _mcDownloaderMode; }
            set { _mcDownloaderMode = value; }
        }

        public bool DoExtendedRangeCheck
        {
            get { return _doExtendedRangeCheck; }
            set { _doExtendedRangeCheck = value; }
        }
        

        public const int MaxWidthBeltprinterImage = 384;

        public const int MaxHeightBeltprinterImage = 255;


        /// <summary>
        /// Public delegate field rather than an event, so any holder can assign or invoke it. In
        /// this class it is raised only from SendActionStartedByDeviceEvent.
        /// </summary>
        public ActionStartedByDeviceEventHandler ActionStartedByDeviceEvent;

        /// <summary>
        /// Logs the request. Only when ActionStartedByDeviceEvent has a subscriber does it raise
        /// that event and then map shutdownAction onto the shutdown event: Prevent raises it with
        /// true, Allow with false, and None raises nothing. With no subscriber the shutdown event
        /// is not raised either.
        /// </summary>
        internal void SendActionStartedByDeviceEvent(DeviceHandheld device, bool started, bool rangeCheck, ShutDownAction shutdownAction)
        {

            ZalmetroLog.WriteLine("device " + device.Serialnumber + " started=" + started + " rangeCheck=" + rangeCheck + " shitDownAction=" + shutdownAction);
            if (ActionStartedByDeviceEvent != null)
            {
                ZalmetroLog.WriteLine("Raise ActionStartedByDeviceEvent");
                ActionStartedByDeviceEvent(this, new ActionStartedByDeviceEventArgs(device, started, rangeCheck));

                if (shutdownAction != ShutDownAction.None)
                    fireShutdwonAllowedEvent(shutdownAction == ShutDownAction.Prevent);
            }
        }

        /// <summary>
        /// Public delegate field rather than an event, so callers may assign it directly.
        /// SendCannotUpdateReason invokes it only when it is set.
        /// </summary>
        public CannotUpdateEventHandler sendCannotUpdateReason;

        public void SendCannotUpdateReason(Device device, CannotUpdateReason reason, Exception ex)
        {
            if (sendCannotUpdateReason != null)
                sendCannotUpdateReason(this, new CannotUpdateEventArgs(device, reason, ex));
        }

        /// <summary>
        /// Name of the "no serial radio link" choice. ComPort accepts it because
        /// getAvailableCOMPorts(true) appends it, and connecting with it selected disables radio.
        /// </summary>
        public static string NULLCOMPORT = "none";

        /// <summary>
        /// Stays empty until setFirmwarePath accepts an existing directory. Every firmware lookup
        /// combines paths under it, so while it is empty the paths resolve relative to the working
        /// directory.
        /// </summary>
        private static string _firmwarePath = "";
        /// <summary>
        /// Holds handhelds, Sol units and RF printer stations. Routers are kept in _detectedOMBs
        /// instead.
        /// </summary>
        protected List<Device> _devicelist;

        #region Events
        public event DeviceEventHandler Rs232CommunicationError;

        /// <summary>
        /// Logs the router's RS232 error and forwards it to subscribers. Nothing is raised when
        /// there are none.
        /// </summary>
        internal void fireRs232CommunicationError(DeviceRouter device)
        {
            ZalmetroLog.WriteLine("fireRs232CommunicationError(" + device.Serialnumber + ")");
            if (Rs232CommunicationError != null)
                Rs232CommunicationError(this, new DeviceEventArgs(device));
        }

        public event ConnectionErrorEventHandler ConnectionError;


        /// <summary>
        /// Returns the driver library's assembly by looking up the assembly that defines its Button
        /// form type.
        /// </summary>
        public Assembly OmanDrvAssembly
        {
            get { return Assembly.GetAssembly(typeof(GALVONIA.ZalmetroDRV.Hermes.Forms.Button)); }
        }
        #endregion

        private GALVONIA.ZalmetroDRV.ZalmetroDRVFacade _omanFacade;
        /// <summary>
        /// -1 means no override. Connecting replaces the config's server port only when this value
        /// is above -1.
        /// </summary>
        private int _forceUDPPortForTest = -1;
        /// <summary>
        /// Empty means no override. A non-empty value replaces the config's COM port at connect
        /// time.
        /// </summary>
        private string _forceCOMPortForTest = String.Empty;

        public int ForceUDPPortForTest
        {
            set { _forceUDPPortForTest = value; }
        }

        public string ForceCOMPortForTest
        {
            set { ZalmetroLog.WriteLine("ForceCOMPortForTest: " + value); _forceCOMPortForTest = value; }
        }

        /// <summary>
        /// Read and written through the static setFirmwareUpdateForceMode and
        /// isFirmwareUpdateForceMode pair. Both go through LibManager.EldaTorInstance, not through
        /// the instance at hand.
        /// </summary>
        private bool _sfirmwareUpdateForceMode = false;

        internal bool FirmwareUpdateForceMode
        {
            set { _sfirmwareUpdateForceMode = value; }
        }


        #region Variablen

        /// <summary>
        /// Zero until setBaudRate is called. Connecting with radio enabled fails while it is still
        /// zero.
        /// </summary>
        private int _comBaudrate;

        /// <summary>
        /// Static, so it is shared by all instances. onNewDevice sets it to the first router
        /// reported while it is null; oman_Connected clears it, and so does the removal of that
        /// router.
        /// </summary>
        private static DeviceRouter _rs232Device = null;
        internal static DeviceRouter Rs232Device
        {
            get { return EldaTor._rs232Device; }
        }

        /// <summary>
        /// Routers reported while an RS232 device exists whose serial differs from it. The list is
        /// cleared on every successful connect.
        /// </summary>
        private static List<DeviceRouter> _rs485Devices = new List<DeviceRouter>();

        internal static List<DeviceRouter> Rs485Devices
        {
            get { return EldaTor._rs485Devices; }
        }

        /// <summary>
        /// Every router object reported by the driver, including the RS232 device. onNewDevice
        /// keeps at most one entry per serial.
        /// </summary>
        private List<DeviceRouter> _detectedOMBs = new List<DeviceRouter>();

        /// <summary>
        /// Set by each constructor call from marker files in the current directory, so every new
        /// instance reads them again.
        /// </summary>
        internal static bool TestMode = false;

        internal static bool LogLogDownload = false;
        internal static bool LogFirmwareUpdate = false;

        /// <summary>
        /// Maps setting keys to firmware or font file names and is filled by the static
        /// constructor. Values containing an asterisk are file-name patterns rather than literal
        /// names.
        /// </summary>
        public static Dictionary<string, string> _appSettings = new Dictionary<string, string>();
        private string _comPort = NULLCOMPORT;

        private int _serverPort = 25000;
        private string _hostName = Environment.MachineName;
        /// <summary>
        /// Becomes the same object as cfg once connecting gets past its checks. OnOmanDRVError
        /// reports it, so it stays null if no connect has got that far.
        /// </summary>
        private OMConfig _omConfig = null;
        /// <summary>
        /// Config built on connect. CheckNetworkInspection does nothing while it is null and
        /// otherwise writes MaintenanceMode into it.
        /// </summary>
        private OMConfig cfg;

        private int _defaultTimeout = 8000;
        private int _hermesGetStatusTimeout = 10000;
        private int _hermesGetSetupTimeout = 10000;
        private Codepages _codePage = Codepages.CODEPAGE_852;

        private static string _printerImageA = string.Empty;
        private static string _printerImageB = string.Empty;

        #endregion

        public enum Codepages
        {
            CODEPAGE_850 = 0,
            CODEPAGE_852 = 1,
            CODEPAGE_1250 = 2,
            CODEPAGE_1251 = 3,
            CODEPAGE_1252 = 4,
            CODEPAGE_1253 = 5,
            CODEPAGE_1257 = 6,
        }

        /// <summary>
        /// Runs once per process before first use, so the table exists before any instance reads
        /// it. Dictionary.Add would throw if a key were added twice.
        /// </summary>
        static EldaTor()
        {
            _appSettings.Add("updateable_DON_desktop", "desktop.bin");
            _appSettings.Add("updateable_DON_online", "dononl.bin");
            _appSettings.Add("updateable_MAX_desktop", "mdesktop.bin");
            _appSettings.Add("updateable_MAX_online", "maxonl.bin");
            _appSettings.Add("updateable_LEO_2_desktop", "ldesktop.bin");
            _appSettings.Add("updateable_LEO_2_online", "leoonl.bin");
            _appSettings.Add("updateable_SOL_image", "image.tgz");
            _appSettings.Add("updateable_OMB_2_image", "router2.ver");
            _appSettings.Add("updateable_OMB_3_image", "OMB3_V*.ver");
            _appSettings.Add("updateable_OMB_image", "router.ver");
            _appSettings.Add("updateable_ROUTER_image", "router.ver");
            _appSettings.Add("updateable_OMT_master_image", "terminal.ver");
            _appSettings.Add("updateable_OMT_slave_image", "termslav.ver");
            _appSettings.Add("chinese_max_don_font", "CHFONT.DON");
            _appSettings.Add("updateable_ROUTER2_image", "router_2.ver");
            _appSettings.Add("updateable_COLUMBUS_image", "ColumbusIO.hex");
        }

        /// <summary>
        /// Each flag is true exactly when its marker file exists in the current working directory
        /// at construction time. A file added later only counts for a new instance.
        /// </summary>
        public EldaTor()
        {
            _devicelist = new List<Device>();
            TestMode = File.Exists("omtest.zyx");
            LogLogDownload = File.Exists("omloglog.zyx");
            LogFirmwareUpdate = File.Exists("omlogfw.zyx");
        }


        public event System.EventHandler<OmanDRVErrorEventArgs> OmanDRVError;

        /// <summary>
        /// Logs the message, then raises OmanDRVError with the exception and the config of the last
        /// connect, which may be null.
        /// </summary>
        public void OnOmanDRVError(ErrorProviderEventArgs e)
        {
            ZalmetroLog.WriteLine("OnOmanDRVError: " + e.ErrorMessage);
            if (OmanDRVError != null)
                OmanDRVError(this, new OmanDRVErrorEventArgs(e.Exception, _omConfig));
        }

        public int DefaultTimeout
        {
            get { return _defaultTimeout; }
            set { _defaultTimeout = value; }
        }

        public int HermesGetStatusTimeout
        {
            get { return _hermesGetStatusTimeout; }
            set { _hermesGetStatusTimeout = value; }
        }

        public int HermesGetSetupTimeout
        {
            get { return _hermesGetSetupTimeout; }
            set { _hermesGetSetupTimeout = value; }
        }

        public Codepages Codepage
        {
            get { return _codePage; }
            set { _codePage = value; }
        }

        /// <summary>
        /// Counts the devices in either list whose status is one of nine update-related states,
        /// including waiting_for_firmware_update and successfullyUpdatedMessagebox. For example,
        /// two handhelds, one in desktop_updating and one normal, plus a router in
        /// waiting_for_firmware_update, give 2.
        /// </summary>
        public int FirmwareUpdatesCurrentlyRunning
        {
            get
            {
                int count = 0;
                foreach (Device d in this._devicelist)
                {
                    if ((d.Status == Device.Stati.bly_updating) ||
                         (d.Status == Device.Stati.desktop_updating) ||
                         (d.Status == Device.Stati.fonts_updating) ||
                         (d.Status == Device.Stati.online_updating) ||
                         (d.Status == Device.Stati.online2_updating) ||
                         (d.Status == Device.Stati.online3_updating) ||
                         (d.Status == Device.Stati.FW_updating)||
                         (d.Status == Device.Stati.waiting_for_firmware_update) ||
                         (d.Status == Device.Stati.successfullyUpdatedMessagebox)
                         )
                    {
                        count++;
                    }
                }
                // Routers come from _detectedOMBs, which also holds the RS232 device, so each
                // listed router counts once.
                foreach (Device router in this._detectedOMBs)
                {
                    if (router != null && (
                        (router.Status == Device.Stati.bly_updating) ||
                         (router.Status == Device.Stati.desktop_updating) ||
                         (router.Status == Device.Stati.fonts_updating) ||
                         (router.Status == Device.Stati.online_updating) ||
                         (router.Status == Device.Stati.online2_updating) ||
                         (router.Status == Device.Stati.online3_updating) ||
                         (router.Status == Device.Stati.FW_updating)||
                         (router.Status == Device.Stati.waiting_for_firmware_update) ||
                         (router.Status == Device.Stati.successfullyUpdatedMessagebox)
                         ))
                    {
                        count++;
                    }
                }
                return count;
            }
        }


        /// <summary>
        /// Static, so one image setting is shared by all instances.
        /// </summary>
        public static string printerImageA
        {
            get { return EldaTor._printerImageA; }
            set { EldaTor._printerImageA = value; }
        }

        public static string printerImageB
        {
            get { return EldaTor._printerImageB; }
            set { EldaTor._printerImageB = value; }
        }

        #region Events

        public delegate void DeviceAppeared(object sender, DeviceEventArgs a);
        public event EldaTor.DeviceAppeared DeviceAppearedEvent;

        public delegate void DeviceDisappeared(object sender, DeviceEventArgs a);
        public event EldaTor.DeviceDisappeared DeviceDisappearedEvent;

        public delegate void EldaTorStateChangedEventHandler(object sender, EldaTorStateChangedEventArgs e);
        public event EldaTor.EldaTorStateChangedEventHandler EldaTorStateChanged;

        public delegate void DeviceStateChangedEventHandler(object sender, DeviceEventArgs e);
        public event EldaTor.DeviceStateChangedEventHandler DeviceStateChanged;

        public delegate void ProgressChanged(object sender, DeviceEventArgs deviceEventArgs);
        public event EldaTor.ProgressChanged ProgressChangedEvent;

        public delegate void StateAdditionalInfoChanged(object sender, DeviceEventArgs deviceEventArgs);
        public event EldaTor.StateAdditionalInfoChanged StateAdditionalInfoChangedEvent;

        public delegate void DeviceUpdated(object sender, DeviceEventArgs deviceEventArgs);
        public event EldaTor.DeviceUpdated DeviceUpdatedEvent;

        public delegate void BLYUploaded(object sender, DeviceEventArgs deviceEventArgs);
        public event EldaTor.BLYUploaded BLYUploadedEvent;

        public event ShutdownAllowedStateChanged ShutdownAllowedStateChangedEvent;

        /// <summary>
        /// preventShutdown is passed to subscribers unchanged. oman_Connected calls this with false
        /// right after a connection is made.
        /// </summary>
        public void fireShutdwonAllowedEvent(bool preventShutdown)
        {
            if (ShutdownAllowedStateChangedEvent != null)
            {
                ZalmetroLog.WriteLine("Raise ShutdownAllowedStateChangedEvent preventShutdown=" + preventShutdown);
                ShutdownAllowedStateChangedEvent(this, new ShutdownEventArgs(preventShutdown));
            }
        }

        /// <summary>
        /// Asks each detected router with this serial to raise its own appeared event. onNewDevice
        /// calls this just after adding a new serial, so normally exactly one entry matches.
        /// </summary>
        public void fireNewRouterEvent(int serialNumber)
        {
            ZalmetroLog.log(ZalmetroLog.LogType.RouterDetails, "fireNewRouterEvent(). serial: " + serialNumber);
            foreach (Device device in this._detectedOMBs)
            {
                if (device.Serialnumber == serialNumber)
                {
                    device.fireDeviceAppearedEvent();
                }
            }
        }

        /// <summary>
        /// After subscribers are told, every state change re-evaluates network inspection, because
        /// the outcome depends on the router statuses that may just have changed.
        /// </summary>
        public void fireStateChangedEvent(Device device)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            if (DeviceStateChanged != null)
                DeviceStateChanged(this, args);
            CheckNetworkInspection(false);
        }

        public void fireProgressChangedEvent(Device device)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            if (ProgressChangedEvent != null)
            {
                this.ProgressChangedEvent(this, args);
            }
        }

        public void fireStateAdditionalInfoChangedEvent(Device device)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            if (this.StateAdditionalInfoChangedEvent != null)
            {
                this.StateAdditionalInfoChangedEvent(this, args);
            }
        }

        public void fireDeviceUpdatedEvent(Device device)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            if (this.DeviceUpdatedEvent != null)
            {
                this.DeviceUpdatedEvent(this, args);
            }
        }

        /// <summary>
        /// Raises DeviceUpdatedEvent once per entry of _devicelist. Routers in _detectedOMBs are
        /// not included.
        /// </summary>
        public void fireAllDevicesUpdatedEvent()
        {
            foreach (Device device in this._devicelist)
            {
                DeviceEventArgs args = new DeviceEventArgs(device);
                if (this.DeviceUpdatedEvent != null)
                {
                    this.DeviceUpdatedEvent(this, args);
                }
            }
        }

        public event UploadFileFailedEvent UploadFileFailed;
        public delegate void UploadFileFailedEvent(object sender, UploadFileErrorEventArgs e);

        public void FireUploadFileFailedEvent(Device device, string file, string errorMessage)
        {
            ZalmetroLog.WriteLine("FireUploadFileFailedEvent(" + device + ", " + file + ", " + errorMessage + ")");
            if (UploadFileFailed != null)
                UploadFileFailed(this, new UploadFileErrorEventArgs(device, file, errorMessage));
        }

        public event NetworkUpdateFinished NetworkUpdateFinishedEvent;

        public delegate void NetworkUpdateFinished(object sender, System.EventArgs e);

        /// <summary>
        /// Passes null instead of an EventArgs instance, so handlers cannot rely on the argument.
        /// </summary>
        public void fireNetworkUpdateFinishedEvent()
        {
            if (NetworkUpdateFinishedEvent != null)
            {
                NetworkUpdateFinishedEvent(this, null);
            }
        }
        #endregion

        /// <summary>
        /// Sets the downgrade flag on each router before handing it to NetworkDevicesFWUpgrade.
        /// Entries that are not DeviceRouter are only logged and skipped.
        /// </summary>
        public void StartRouterDeviceUpgrade(List<Device> deviceList, bool omNetDowngrade)
        {
            foreach (Device d in deviceList)
            {
                DeviceRouter dr = d as DeviceRouter;
                if (dr != null)
                {
                    ZalmetroLog.WriteLine("NetworkDevicesFWUpgrade.StartDeviceUpgrade(" + d.Serialnumber + ")");
                    dr.OMNetDowngrade = omNetDowngrade;
                    NetworkDevicesFWUpgrade.StartDeviceUpgrade(dr);
                }
                else
                    ZalmetroLog.WriteLine("Device " + d.Serialnumber + " is not a router-device");
            }
        }

        /// <summary>
        /// Reads static state of NetworkDevicesFWUpgrade, so every instance returns the same value.
        /// </summary>
        public bool NetworkUpdateRunning
        {
            get { return NetworkDevicesFWUpgrade.UpgradesRunning; }
        }

        /// <summary>
        /// Returns the first router whose firmware file is missing. The RS232 device is checked
        /// first, then the RS485 routers that can update, in list order. Returns null when there is
        /// no RS232 device (even if RS485 routers exist) or when every checked file exists.
        /// </summary>
        public Device CheckNetworkupdate()
        {
            Device result = null;
            if (Rs232Device == null) return null;

            result = Rs232Device.FWFileExists == false ? Rs232Device : null;

            if (result == null)
            {
                foreach (DeviceRouter dev in Rs485Devices)
                {
                    if (dev.CanUpdateFirmware)
                    {
                        if (dev.FWFileExists == false)
                        {
                            result = dev;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Starts an upgrade of the whole network with the argument false.
        /// </summary>
        public void NetworkUpdate()
        {
            NetworkDevicesFWUpgrade.StartNetworkUpgrade(false);
        }

        /// <summary>
        /// Static entry point. It writes the flag on the LibManager instance and then raises
        /// DeviceUpdatedEvent for each of that instance's listed devices.
        /// </summary>
        public static void setFirmwareUpdateForceMode(bool isUpdated)
        {
            LibManager.EldaTorInstance._sfirmwareUpdateForceMode = isUpdated;
            LibManager.EldaTorInstance.fireAllDevicesUpdatedEvent();
        }

        public static bool isFirmwareUpdateForceMode()
        {
            return LibManager.EldaTorInstance._sfirmwareUpdateForceMode;
        }

        public static string getFirmwarePath()
        {
            return EldaTor._firmwarePath;
        }

        /// <summary>
        /// Accepts only a directory that exists at call time. Otherwise it returns false and keeps
        /// the previous path.
        /// </summary>
        public static bool setFirmwarePath(string s)
        {
            if (Directory.Exists(s))
            {
                _firmwarePath = s;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The setter accepts a value only if it equals a current port name or the none entry; the
        /// comparison is case-sensitive. Any other value is ignored without error. For example,
        /// with COM1 and COM3 present, setting COM9 leaves the old value.
        /// </summary>
        public string ComPort
        {
            get { return this._comPort; }
            set
            {
                string[] availableCOMPorts = getAvailableCOMPorts(true);
                for (int i = 0; i < availableCOMPorts.Length; i++)
                {
                    string s = availableCOMPorts[i];
                    if (s.Equals(value))
                    {
                        ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "setComPort: " + value);
                        this._comPort = value;
                    }
                }
            }
        }

        public int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; }
        }

        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        /// <summary>
        /// Only stores the rate for the next connect, where zero blocks a radio connection.
        /// </summary>
        public void setBaudRate(int comBaudrate)
        {
            ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "setbaudrate: " + comBaudrate);
            this._comBaudrate = comBaudrate;
        }

        /// <summary>
        /// Static handler, so it reaches the live instance through LibManager to raise
        /// OmanDRVError. It then writes a framed error block to the log, switching the console
        /// colour and restoring the original colour at the end.
        /// </summary>
        private static void oman_ErrorProvider(object sender, GALVONIA.ZalmetroDRV.Utils.ErrorProviderEventArgs e)
        {
            LibManager.EldaTorInstance.OnOmanDRVError(e);

            ConsoleColor org = Console.ForegroundColor;

            Console.ForegroundColor = ConsoleColor.Red;
            ZalmetroLog.WriteLine("***********************************************************************");
            ZalmetroLog.WriteLine("ERROR RECEIVED:\n" + e.ErrorMessage + "\n");
            Console.ForegroundColor = ConsoleColor.DarkGray;
            ZalmetroLog.WriteLine("EXCEPTION:\n" + e.Exception.ToString());
            Console.ForegroundColor = ConsoleColor.Red;
            ZalmetroLog.WriteLine("***********************************************************************");

            Console.ForegroundColor = org;
        }

        /// <summary>
        /// Tells SendActionStartedByDeviceEvent whether to raise the shutdown event and with which
        /// value.
        /// </summary>
        internal enum ShutDownAction { None, Allow, Prevent };

        internal delegate void NetworkInspectionChangedEvent(object sender, bool networkInspectionOn);

        internal event NetworkInspectionChangedEvent NetworkInspectionChanged;

        /// <summary>
        /// Decides whether network inspection (the config's MaintenanceMode) may be on and pushes
        /// the result to the config and to NetworkInspectionChanged. It is allowed when there is no
        /// RS232 router, or that router is normal or in communication_error, and no RS485 router is
        /// FW_updating or waiting_for_firmware_update. forceFalse turns it off outright. Before the
        /// first connect cfg is null and nothing happens.
        /// </summary>
        internal void CheckNetworkInspection(bool forceFalse)
        {
            if (cfg != null)
            {
                ZalmetroLog.WriteLine("CheckNetworkInspection(" + forceFalse + ")");
                bool allowed = false;
                if (forceFalse)
                {
                    allowed = false;
                    ZalmetroLog.WriteLine("allowed1=" + allowed);
                }
                else
                {
                    allowed = ((Rs232Device == null) ||
                (Rs232Device != null && (Rs232Device.Status == Device.Stati.communication_error || Rs232Device.Status == Device.Stati.normal)));
                    if (allowed)
                    {
                        // Stops at the first updating router, since one is enough to disallow
                        // inspection.
                        foreach (DeviceRouter router in Rs485Devices)
                        {
                            ZalmetroLog.WriteLine("Serialnumber " + router.Serialnumber + " Status: " + router.Status);
                            if (router.Status == Device.Stati.FW_updating || router.Status == Device.Stati.waiting_for_firmware_update)
                            {
                                allowed = false;
                                break;
                            }
                        }
                    }
                }
                cfg.MaintenanceMode = allowed;
                ZalmetroLog.WriteLine("Set NetworkInspection to " + cfg.MaintenanceMode);
                if (this.NetworkInspectionChanged != null)
                    NetworkInspectionChanged(this, allowed);
            }
        }

        /// <summary>
        /// Tears down any previous connection, builds a new facade and config, opens the facade and
        /// then attaches the device and state-machine handlers. Returns false and raises
        /// ConnectionError with the message when radio lacks a port or baud rate, or when any step
        /// throws. Device events reach this class only once Open has returned and the handlers are
        /// attached.
        /// </summary>
        public bool ConnectToGalvoniaNetwork()
        {
            bool erfolg = true;
            // Passing false leaves the old handlers attached, but both device lists are still
            // cleared (raising disappeared events) and the old facade is disposed.
            this.disconnectFromOmanNetwork(false);
            string message = string.Empty;
            try
            {
                _omanFacade = new GALVONIA.ZalmetroDRV.ZalmetroDRVFacade();
                // Attached before the checks below, so a change of RS232 device on this facade
                // triggers a full reconnect through this method even if the later steps fail.
                _omanFacade.Rs232DeviceChanged += new EventHandler(_omanFacade_Rs232Changed);
                ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "connect");
                this.cfg = new OMConfig();
                cfg.MaintenanceMode = true;
                cfg.MachineName = Environment.MachineName;
                cfg.AckNackFilterEnabled = false;
                cfg.ServerPort = _serverPort;
                // Overwrites the machine name set just above with the configured host name, which
                // defaults to the machine name.
                cfg.MachineName = _hostName;
                // With the none entry selected the connection runs without radio. Otherwise radio
                // is enabled on the chosen port, and a zero baud rate fails the connect.
                if (this._comPort == NULLCOMPORT)
                {
                    cfg.EnableRadio = false;
                }
                else
                {
                    cfg.EnableRadio = true;
                    cfg.ComPort = _comPort;
                    if (_comPort == null || _comBaudrate == 0)
                    {

                        message = "COM port or baudrate must be set!";
                        erfolg = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ZalmetroLog.WriteLine(ex.ToString());
                message = ex.Message;
                erfolg = false;
            }
            ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "com + baud set: " + this._comPort + this._comBaudrate);
            if (erfolg)
            {
                try
                {
                    // StartConnecting is announced before Open, so listeners see it ahead of any
                    // ConnectingStateChanged or Connected events.
                    if (EldaTorStateChanged != null)
                        EldaTorStateChanged(this, new EldaTorStateChangedEventArgs(EldaTorState.StartConnecting));

                    ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "connecting to " + this._comPort);
                    ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "Creating a connection to " + this._comPort + ":" + this._comBaudrate);

                    //events
                    _omanFacade.ErrorProvider += oman_ErrorProvider; // is called when an error has occured
                    _omanFacade.Connected += new EventHandler(oman_Connected); // is called when the device has created the connection
                    _omanFacade.ConnectingStateChanged += new ConnectingEventHandler(_omanFacade_ConnectingStateChanged);

                    ZalmetroLog.WriteLine("_forceUDPPortForTest=" + _forceUDPPortForTest + " UDP-port: " + cfg.ServerPort);
                    // The test overrides are applied after the normal settings, so they take
                    // precedence.
                    if (_forceUDPPortForTest > -1)
                        cfg.ServerPort = _forceUDPPortForTest;

                    ZalmetroLog.WriteLine("_forceCOMPortForTest=" + _forceCOMPortForTest + " COM-port: " + cfg.ComPort);
                    if (!String.IsNullOrEmpty(_forceCOMPortForTest))
                        cfg.ComPort = _forceCOMPortForTest;

                    ZalmetroLog.WriteLine("Set com-port " + cfg.ComPort);

                    this._omConfig = this.cfg;
                    // Takes the port back from the config so that a forced test port also shows in
                    // ComPort. Without radio the config keeps its default port, and "none" stays.
                    if (cfg.EnableRadio)
                        this._comPort = this._omConfig.ComPort;

                    ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "Open " + _comPort + ":" + this._comBaudrate + " NetworkInspection allowed " + cfg.MaintenanceMode);
                    // Open receives the finished config. The device and state-machine handlers are
                    // attached only afterwards, and only when the facade exposes a device
                    // collection.
                    _omanFacade.Open(this.cfg);
                    if (_omanFacade != null && _omanFacade.Devices != null)
                    {
                        _omanFacade.Devices.NewDevice += new EventHandler<GALVONIA.ZalmetroDRV.Devices.DeviceEventArgs>(onNewDevice); //hat man ein derat neues Devices erkannt?
                        _omanFacade.Devices.DeviceRemoved += new EventHandler<GALVONIA.ZalmetroDRV.Devices.DeviceEventArgs>(onDeviceRemoved);//Wurde Device entfernt?
                        ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "NewDevice() eventhandler eingehängt");

                        // Each build event lets this class supply its own PowerOn state for that
                        // classic device kind.
                        _omanFacade.ClassicStateMachine.BuildDonStateMachine += new StateMachine.BuildStateMachineEventHandler<IOMState, IDon>(ClassicStateMachine_BuildDonStateMachine);
                        _omanFacade.ClassicStateMachine.BuildLeo2StateMachine += new StateMachine.BuildStateMachineEventHandler<IOMState, ILeo2>(ClassicStateMachine_BuildLeo2StateMachine);
                        _omanFacade.ClassicStateMachine.BuildLeoStateMachine += new StateMachine.BuildStateMachineEventHandler<IOMState, ILeo>(ClassicStateMachine_BuildLeoStateMachine);
                        _omanFacade.ClassicStateMachine.BuildMaxStateMachine += new StateMachine.BuildStateMachineEventHandler<IOMState, IMax>(ClassicStateMachine_BuildMaxStateMachine);

                        _omanFacade.Hermes.DevicePowerOn += new EventHandler<GALVONIA.ZalmetroDRV.HermesManager.PowerOnEventArgs>(_omanFacade_Hermes_DevicePowerOn);
                        _omanFacade.Classic.PowerOn += new EventHandler<GALVONIA.ZalmetroDRV.Classic.ReceivedTelegramEventArgs>(_omanFacade_Classic_PowerOn);
                    }
                }
                catch (Exception ex)
                {
                    ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "ConnectToGalvoniaNetwork(): " + ex.ToString());
                    message = ex.Message;
                    erfolg = false;
                }
            }
            // Raised once on any failure path, carrying the last message that was set.
            if (!erfolg && ConnectionError != null)
                ConnectionError(this, new ConnectionErrorEventArgs(message));
            return erfolg;
        }

        /// <summary>
        /// The facade reports a different RS232 device, so the whole connection is rebuilt; this
        /// also disposes this facade.
        /// </summary>
        private void _omanFacade_Rs232Changed(object sender, EventArgs e)
        {
            ConnectToGalvoniaNetwork();
        }

        /// <summary>
        /// Supplies a MaxPowerOn state bound to the local device with the same serial.
        /// device4serial returns null when that handheld is not listed, and the null is passed on.
        /// </summary>
        private void ClassicStateMachine_BuildMaxStateMachine(object sender, StateMachine.BuildStateMachineEventArgs<IOMState, IMax> e)
        {
            ZalmetroLog.WriteLine("Event BuildMaxStateMachine");
            e.DeviceData.PowerOn = new global::EldaTor.States.Max.MaxPowerOn(device4serial(e.Device.SerialNumber));
        }

        private void ClassicStateMachine_BuildLeo2StateMachine(object sender, StateMachine.BuildStateMachineEventArgs<IOMState, ILeo2> e)
        {
            ZalmetroLog.WriteLine("Event BuildLeo2StateMachine");
            e.DeviceData.PowerOn = new global::EldaTor.States.Leo2.Leo2PowerOn(device4serial(e.Device.SerialNumber));
        }

        private void ClassicStateMachine_BuildLeoStateMachine(object sender, StateMachine.BuildStateMachineEventArgs<IOMState, ILeo> e)
        {
            ZalmetroLog.WriteLine("Event BuildLeoStateMachine");
            e.DeviceData.PowerOn = new global::EldaTor.States.Leo.LeoPowerOn(device4serial(e.Device.SerialNumber));
        }

        private void ClassicStateMachine_BuildDonStateMachine(object sender, StateMachine.BuildStateMachineEventArgs<IOMState, IDon> e)
        {
            ZalmetroLog.WriteLine("Event BuildDonStateMachine");
            e.DeviceData.PowerOn = new global::EldaTor.States.Don.DonPowerOn(device4serial(e.Device.SerialNumber));
        }

        /// <summary>
        /// Only Sol devices are handled, and unknown serials are ignored. A known Sol is rebound to
        /// the new driver device. If its scripting was running, scripting is switched off;
        /// otherwise a new SolConnector handles the power-on.
        /// </summary>
        void _omanFacade_Hermes_DevicePowerOn(object sender, GALVONIA.ZalmetroDRV.HermesManager.PowerOnEventArgs e)
        {
            ZalmetroLog.WriteLine("Event Hermes.DevicePowerOn");

            switch (e.Device.DeviceType)
            {
                case GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.SOL:
                    DeviceHermes dev = (DeviceHermes)device4serial(e.Device.SerialNumber);
                    if (dev != null)
                    {
                        dev.IDevice = e.Device;
                        ZalmetroLog.WriteLine("Received PowerOn from Sol " + e.Device.SerialNumber + " Performance running=" + dev.IsScriptingRunning);
                        if (dev.IsScriptingRunning)
                        {
                            GALVONIA.ZalmetroDRV.Hermes.Perform.ScriptingService runner = (GALVONIA.ZalmetroDRV.Hermes.Perform.ScriptingService)((GALVONIA.ZalmetroDRV.Devices.Hermes.SolDevice)e.Device).ScriptingService;
                            runner.TurnOffScripting();
                            ZalmetroLog.WriteLine("TURNED OFF SCRIPTING FOR " + dev.Serialnumber);
                        }
                        else
                        {
                            SolConnector sc = new SolConnector(this, dev);
                            sc.hermesPowerOn(sender, e);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only instruction 51 is handled; any other value does nothing. The version is built from
        /// the first two data bytes, so 2 and 7 give "2.7", and it is set only when the station is
        /// first added. Every such report refreshes the timestamp, sets the status to normal and
        /// raises the appeared event.
        /// </summary>
        void _omanFacade_Classic_PowerOn(object sender, GALVONIA.ZalmetroDRV.Classic.ReceivedTelegramEventArgs e)
        {
            if (e.Instruction == 51)
            {
                string version = e.Data[0].ToString() + "." + e.Data[1].ToString();
                DeviceRFPrinterstation device = (DeviceRFPrinterstation)device4serial(e.Device.SerialNumber);
                if (device == null)
                {
                    device = new DeviceRFPrinterstation(e.Device);
                    device.Version = version;
                    _devicelist.Add(device);
                }
                device.LastStatusInstruction = DateTime.Now;
                device.Status = Device.Stati.normal;
                fireDeviceAppearedEvent(device);
            }
        }

        /// <summary>
        /// Stops watching a router, drops it from _detectedOMBs and _devicelist, then removes its
        /// RS232 or RS485 role. Removing it from _detectedOMBs first means the later lookup in
        /// fireDeviceDisappearedEvent finds either nothing or a newer instance with that serial,
        /// and that decides whether the event is raised.
        /// </summary>
        private void onDeviceRemoved(object sender, GALVONIA.ZalmetroDRV.Devices.DeviceEventArgs e)
        {
            ZalmetroLog.WriteLine("onDeviceRemoved: " + e.Device.SerialNumber + " Rs232Device=" + (Rs232Device == null ? "null" : Rs232Device.Serialnumber.ToString()));

            // Tests the driver's incoming device object, not the local DeviceRouter looked up
            // below.
            if (e.Device is DeviceRouter)
                ZalmetroTimer.StopWatching((DeviceRouter)e.Device);

            DeviceRouter d = router4serial(e.Device.SerialNumber);
            ZalmetroLog.WriteLine("found router " + (d == null ? "null" : d.Serialnumber.ToString()));

            if (d != null)
            {
                ZalmetroLog.WriteLine("Device disappeared " + d.Serialnumber + " NrDevice " + d.NrOfDevice);
                _detectedOMBs.Remove(d);
                _devicelist.Remove(d);
            }

            DeviceRouter ombToDissappear = null;
            // The RS232 router is checked for a communication error and its slot is cleared, so
            // the next router reported in onNewDevice becomes the RS232 device.
            if (Rs232Device != null && Rs232Device.Serialnumber == e.Device.SerialNumber)
            {
                ZalmetroLog.WriteLine("Rs232-device disappeared");
                Rs232Device.CheckCommunicationError();
                ombToDissappear = Rs232Device;
                _rs232Device = null;
            }
            else
            {
                // Only the first RS485 entry with this serial is removed. The loop breaks right
                // after RemoveAt, so the shifted indexes are never used.
                for (int i = 0; i < Rs485Devices.Count; i++)
                {
                    if (Rs485Devices[i].Serialnumber == e.Device.SerialNumber)
                    {
                        ZalmetroLog.WriteLine(i + ". Rs485-device disappeared");
                        ombToDissappear = Rs485Devices[i];
                        Rs485Devices.RemoveAt(i);
                        ombToDissappear.DelayDisappearance();
                        break;
                    }
                }
            }
            if (ombToDissappear != null)
            {
                ZalmetroLog.WriteLine(ombToDissappear.ToString()+ " disappeared. stop check alive.");
                ombToDissappear.CanCheckAlive = false;

                // After the branches above, this is null when the removed router was the RS232
                // device or no RS232 device existed, and only then is the disappeared event
                // raised. An RS485 router removed while an RS232 device remains raises nothing
                // here.
                if (_rs232Device == null)
                {
                    ZalmetroLog.WriteLine(ombToDissappear.ToString() + " was RS232 -> inform OMSC");
                    fireDeviceDisappearedEvent(ombToDissappear);
                }
            }
            else if (d != null)
            {
                ZalmetroLog.WriteLine("Device " + d.ToString() + " was neither RS232 nor in list of RS485 -> disappear it without further ado");
                d.CanCheckAlive = false;
                fireDeviceDisappearedEvent(d);
            }
        }

        /// <summary>
        /// Unknown serials and devices without a connector are skipped without notice.
        /// </summary>
        public void sendMessage2SolDevice(int serial, Connector.MessageReceiver[] receiver, params string[] msg)
        {
            Device device = device4serial(serial);
            if (device != null)
            {
                IDevice dev = device.IDevice;
                if (device.Connector != null)
                {
                    device.Connector.sendMessage(receiver, msg);
                }
            }
        }

        /// <summary>
        /// Clamps the value to 0..100 before sending: 150 becomes 100 and -5 becomes 0.
        /// </summary>
        public void sendProgress2SolDevice(int serial, int value)
        {
            Device device = device4serial(serial);
            if (device != null)
            {
                IDevice dev = device.IDevice;
                if (device.Connector != null)
                {
                    device.Connector.sendProgress(Math.Max(Math.Min(value, 100), 0));
                }
            }
        }

        /// <summary>
        /// With closing true, every handler attached on connect is detached first. In either case
        /// both device lists are cleared, raising disappeared events, and the facade is disposed.
        /// The field still refers to the disposed facade afterwards.
        /// </summary>
        public void disconnectFromOmanNetwork(bool closing)
        {
            ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "disconnect");
            if (closing && _omanFacade != null)
            {
                _omanFacade.Rs232DeviceChanged -= new EventHandler(_omanFacade_Rs232Changed);
                _omanFacade.ErrorProvider -= new EventHandler<ErrorProviderEventArgs>(oman_ErrorProvider);
                _omanFacade.Connected -= new EventHandler(oman_Connected);
                _omanFacade.ConnectingStateChanged -= new ConnectingEventHandler(_omanFacade_ConnectingStateChanged);

                if (_omanFacade.Devices != null)
                {
                    _omanFacade.Devices.NewDevice -= new EventHandler<GALVONIA.ZalmetroDRV.Devices.DeviceEventArgs>(onNewDevice);
                    _omanFacade.Devices.DeviceRemoved -= new EventHandler<GALVONIA.ZalmetroDRV.Devices.DeviceEventArgs>(onDeviceRemoved);
                }

                if (_omanFacade.ClassicStateMachine != null)
                {
                    _omanFacade.ClassicStateMachine.BuildMaxStateMachine -= new StateMachine.BuildStateMachineEventHandler<IOMState, IMax>(ClassicStateMachine_BuildMaxStateMachine);
                    _omanFacade.ClassicStateMachine.BuildLeo2StateMachine -= new StateMachine.BuildStateMachineEventHandler<IOMState, ILeo2>(ClassicStateMachine_BuildLeo2StateMachine);
                    _omanFacade.ClassicStateMachine.BuildLeoStateMachine -= new StateMachine.BuildStateMachineEventHandler<IOMState, ILeo>(ClassicStateMachine_BuildLeoStateMachine);
                    _omanFacade.ClassicStateMachine.BuildMaxStateMachine -= new StateMachine.BuildStateMachineEventHandler<IOMState, IMax>(ClassicStateMachine_BuildMaxStateMachine);
                }
                if (_omanFacade.Hermes != null)
                    _omanFacade.Hermes.DevicePowerOn -= new EventHandler<GALVONIA.ZalmetroDRV.HermesManager.PowerOnEventArgs>(_omanFacade_Hermes_DevicePowerOn);
            }
            this.clearDeviceList();
            this.clearOMBList();
            if (_omanFacade != null)
            {
                ZalmetroLog.WriteLine("Dispose of OmanFacade");
                _omanFacade.Dispose();
            }
            ZalmetroLog.WriteLine("disconnected from GalvoniaNetwork");
        }

        /// <summary>
        /// Sets the channel on the given router directly, whether or not it is in _detectedOMBs.
        /// tryToSetRFChannelNumber, by contrast, acts only on listed instances.
        /// </summary>
        public void tryToChangeRFChannelNumber(DeviceRouter device, int targetChannelNumber)
        {
            device.Channel = targetChannelNumber;
        }

        public void simulateFirmwareUpdate()
        {
        }

        /// <summary>
        /// Returns the live list itself, so changes made by the caller affect this class.
        /// </summary>
        public List<Device> getDevices()
        {
            return this._devicelist;
        }

        public List<DeviceRouter> getDetectedOMBs()
        {
            return this._detectedOMBs;
        }

        /// <summary>
        /// Resets errors and lets the classic updater append the device types it found no firmware
        /// for. Sol is added when no Sol archive version was found. If anything was appended, a
        /// header is prefixed; with only Sol missing, the result is the header, a newline and Sol.
        /// </summary>
        public void readAvailableFWVersions(ref string errors)
        {
            errors = null;
            ClassicFWUpdater.initAvailableFirmwareVersions(_firmwarePath, ref errors);
            HermesFWVersion.InitAvailableVersion(getHermesArchiveFileName(), getVersionInArchiveFilename());

            if (string.IsNullOrEmpty(HermesFWVersion.Version))
                errors = errors + Environment.NewLine + "Sol";

            if (!String.IsNullOrEmpty(errors))
                errors = "No Firmware has been found for the following device-types:" + errors;
        }

        /// <summary>
        /// Each call rescans the folder; nothing is cached.
        /// </summary>
        public string getHermesArchiveFileName()
        {
            return getHermesArchiveFileAndVersion().Path;
        }

        public static string getRubiconArchiveVersion()
        {
            return getRubiconArchiveFileAndVersion().Version;
        }

        public string getRubiconArchiveFileName()
        {
            return getRubiconArchiveFileAndVersion().Path;
        }

        /// <summary>
        /// Pairs a version string with an archive path. Both strings are empty when nothing was
        /// found.
        /// </summary>
        private class FirmwareInfo
        {
            private string _version;
            private string _path;
            public FirmwareInfo(string version, string path)
            {
                _version = version;
                _path = path;
            }

            public string Version
            {
                get { return _version; }
                set { _version = value; }
            }

            public string Path
            {
                get { return _path; }
                set { _path = value; }
            }
        }

        // always use the highest file
        private static FirmwareInfo getHermesArchiveFileAndVersion()
        {
            // Scans the Sol folder under the firmware path for update archives and keeps the one
            // with the highest version, compared with OVersion's > operator. A later file replaces
            // the current best only when its version is strictly greater. Returns empty strings
            // when the folder or a matching file is missing.
            FirmwareInfo result = new FirmwareInfo("", "");
            String updateFilePattern = "update_caesar_sol_*.tar.gz";

            string[] files = new string[0];
            if (Directory.Exists(Path.Combine(_firmwarePath, "Sol")))
                files = Directory.GetFiles(Path.Combine(_firmwarePath, "Sol"), updateFilePattern);

            updateFilePattern = updateFilePattern.Replace("*", "((\\d+\\.\\d+\\.\\d+\\.\\d+)(-dev)?)");

            OVersion highestVersion = new OVersion();

            for (int i = 0; i < files.Length; i++)
            {
                Match mFwUpdate = Regex.Match(Path.GetFileName(files[i]), updateFilePattern);
                OVersion version;


                // A name that does not match gets a default OVersion, the same kind of value the
                // search starts from.
                if (mFwUpdate.Success == true)
                    version = new OVersion(mFwUpdate.Groups[2].Value);
                else
                    version = new OVersion();

                if (version > highestVersion)
                {
                    highestVersion = version;
                    result = new FirmwareInfo(mFwUpdate.Groups[1].Value, files[i]);
                }
            }

            return result;
        }

        // always use the highest file
        private static FirmwareInfo getRubiconArchiveFileAndVersion()
        {
            // Checks each zip in the firmware subfolder by reading the version from inside the
            // archive, not from the file name. Archives without a readable version are skipped.
            // The recorded version is OVersion's string form, so any -dev suffix is dropped.
            FirmwareInfo result = new FirmwareInfo("", "");

            string[] files = new string[0];
            if (Directory.Exists(Path.Combine(_firmwarePath, "Galvonia7")))
                files = Directory.GetFiles(Path.Combine(_firmwarePath, "Galvonia7"), "*.zip");
            OVersion highestVersion = new OVersion();

            foreach (String file in files)
            {
                OVersion fwVersion = getRubiconFirmwareVersion(file);
                
                if (fwVersion == null)
                {
                    continue;
                }

                if (fwVersion > highestVersion)
                {
                    highestVersion = fwVersion;
                    result = new FirmwareInfo(fwVersion.ToString(), file);
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the zip, reads system/build.prop and extracts the four-part number after
        /// ro.build.version=, ignoring an optional -dev suffix. Returns null when the version line
        /// is missing or when anything throws while opening or reading.
        /// </summary>
        private static OVersion getRubiconFirmwareVersion(string path)
        {
            try
            {
                // The using block disposes the zip on both return paths.
                using (ZipFile zf = new ZipFile(path))
                {
                    int entryIndex = zf.FindEntry("system/build.prop", true);
                    Stream zis = zf.GetInputStream(entryIndex);
                    StreamReader s = new StreamReader(zis);
                    string content = s.ReadToEnd();
                    s.Close();
                    zis.Close();
                    Match m = Regex.Match(content, "ro.build.version=((\\d+\\.\\d+\\.\\d+\\.\\d+)(-dev)?)");
                    if (m.Success == true)
                    {
                        string verstring = m.Groups[2].Value;

                        OVersion version = new OVersion(verstring);

                        return version;
                    }
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the highest-version search. When no archive was found the path is empty and
        /// File.Exists returns false.
        /// </summary>
        public bool HermesFWFileExists()
        {
            return File.Exists(getHermesArchiveFileName());
        }
        public bool RubiconFWFileExists()
        {
            return File.Exists(getRubiconArchiveFileName());
        }

        /// <summary>
        /// Fixed entry name, passed together with the Sol archive path to
        /// HermesFWVersion.InitAvailableVersion.
        /// </summary>
        public string getVersionInArchiveFilename()
        {
            return "/om_version";
        }

        /// <summary>
        /// Port names are sorted as plain strings, so COM10 comes before COM2. When the flag is
        /// set, the none entry is appended last: ports COM3 and COM1 give COM1, COM3, none.
        /// </summary>
        public static string[] getAvailableCOMPorts(bool appendNULLComportForEthernetOnlyConnections)
        {
            string[] availableCOMPorts = System.IO.Ports.SerialPort.GetPortNames();
            Array.Sort(availableCOMPorts);

            if (!appendNULLComportForEthernetOnlyConnections)
            {
                return availableCOMPorts;
            }
            else
            {
                string[] result = new String[availableCOMPorts.Length + 1];
                for (int i = 0; i < availableCOMPorts.Length; i++)
                {
                    result[i] = availableCOMPorts[i];
                }
                result[result.Length - 1] = NULLCOMPORT;
                return result;
            }
        }

        /// <summary>
        /// Lists each baud-rate enum value as an int, in the order Enum.GetValues returns them,
        /// which is by underlying value.
        /// </summary>
        public List<int> getAvailableBaudrates()
        {
            List<int> baudrates = new List<int>();
            foreach (GALVONIA_BaudRate rate in System.Enum.GetValues(typeof(GALVONIA_BaudRate)))
            {
                int value = (int)rate;
                baudrates.Add(value);
            }
            return baudrates;
        }

        /// <summary>
        /// Builds channels 5 through 65 inclusive, 61 entries, as a new list on each call.
        /// </summary>
        public static List<Channel> getAvailableChannels()
        {

            List<Channel> result = new List<Channel>();
            for (int i = 5; i <= 65; i++)
            {
                Channel c = new Channel(i);
                result.Add(c);
            }
            return result;
        }

        /// <summary>
        /// Matches by reference, so a router object that is not itself in _detectedOMBs is left
        /// unchanged even if its serial is listed.
        /// </summary>
        public void tryToSetRFChannelNumber(DeviceRouter selectedDevice, int targetChannel)
        {
            foreach (DeviceRouter device in this._detectedOMBs)
            {
                if (device == selectedDevice)
                {
                    device.Channel = targetChannel;
                }
            }
        }

        /// <summary>
        /// Sends a fixed sequence of texts, a paper feed and a job to the belt printer of the first
        /// MAX device in _devicelist. Does nothing when no MAX device is listed.
        /// </summary>
        public void beltPrinterTest()
        {
            Device device = this.device4type(Device.DeviceType.MAX);
            if (device != null)
            {
                MaxDevice dev = (MaxDevice)device.IDevice;
                dev.Commands.BeltPrinter.Open();
                dev.Commands.BeltPrinter.PrintText("Hello World\r", Encoding.ASCII);
                dev.Commands.BeltPrinter.PrintText(" another text", Encoding.ASCII);
                dev.Commands.BeltPrinter.PaperFeed(3);
                dev.Commands.BeltPrinter.PrintText(" last text", Encoding.ASCII);
                dev.Commands.BeltPrinter.PrintOutJob("test", "button", Encoding.ASCII);
            }
        }

        #region private functions
        /// <summary>
        /// Returns the first entry with this serial that is a DeviceHandheld, or null. Entries of
        /// other types with the same serial are passed over.
        /// </summary>
        public Device device4serial(int serial)
        {
            DeviceHandheld device = null;
            foreach (Device d in this._devicelist)
            {
                if (d.Serialnumber == serial)
                {
                    if (d is DeviceHandheld)
                    {
                        device = d as DeviceHandheld;
                        break;
                    }
                }
            }
            return device;
        }

        /// <summary>
        /// Returns the first router in _detectedOMBs with this serial, or null. Both type branches
        /// give the same result.
        /// </summary>
        public DeviceRouter router4serial(int serial)
        {
            ZalmetroLog.WriteLine("Find " + serial + " _detectedOMBs.Count=" + _detectedOMBs.Count);
            DeviceRouter result = null;
            foreach (DeviceRouter device in this._detectedOMBs)
            {
                ZalmetroLog.WriteLine("device.Serialnumber=" + device.Serialnumber);
                if (device.Serialnumber == serial)
                {
                    if (device is DeviceTerminal)
                    {
                        result = (DeviceTerminal)device;
                        break;
                    }
                    else if (device is DeviceRouter)
                    {
                        result = (DeviceRouter)device;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first device of the given type in _devicelist, cast to DeviceHandheld, or
        /// null when none matches.
        /// </summary>
        private Device device4type(Device.DeviceType type)
        {
            DeviceHandheld device = null;
            foreach (Device d in _devicelist)
            {
                if (d.Devicetype == type)
                {
                    device = (DeviceHandheld)d;
                    break;
                }
            }
            return device;
        }

        /// <summary>
        /// Builds size uppercase letters. 26 * NextDouble() + 65 floors to a value from 65 to 90,
        /// so 0.5 gives 78, the letter N. lowerCase lowers the whole result. A new Random is
        /// created on each call.
        /// </summary>
        private string RandomString(int size, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            for (int i = 0; i < size; i++)
            {
                char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }

        /// <summary>
        /// Opens the font file at firmware path, then device type name, then configured font name,
        /// and hands the open stream to a FontUploader; the stream is not closed here. Returns null
        /// only when the setting key is absent, and the static constructor adds that key.
        /// </summary>
        public FontUploader uploadFont(int serialnumber)
        {
            Device d = device4serial(serialnumber);
            if (_appSettings.ContainsKey("chinese_max_don_font"))
            {
                FileStream fs = new FileStream(Path.Combine(Path.Combine(_firmwarePath, d.Devicetype.ToString()), _appSettings["chinese_max_don_font"]), FileMode.Open, FileAccess.Read);

                FontUploader up = new FontUploader(d, fs, "FONT");
                return up;
            }
            return null;
        }

        /// <summary>
        /// Turns a driver device report into local objects. Router kinds become DeviceRouter or
        /// DeviceTerminal: the first one reported while there is no RS232 device takes that role,
        /// and later ones with a different serial join the RS485 list. A router enters
        /// _detectedOMBs once per serial, where it is announced and asked for its version. Any
        /// other kind is mapped to a handheld type and replaces any listed device with the same
        /// serial.
        /// </summary>
        private void onNewDevice(object sender, GALVONIA.ZalmetroDRV.Devices.DeviceEventArgs e)
        {
            ZalmetroLog.WriteLine("EldaTor: NEW DEVICE: onNewDevice tele=" + e.Device.SerialNumber);
            Device.DeviceType type = Device.DeviceType.UNDEFINED;
            DeviceRouter iDevice = null;

            switch (e.Device.DeviceType)
            {
                case GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMB: iDevice = new DeviceRouter(Device.DeviceType.OMB, e.Device);
                    break;
                case GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMB_SLAVE: iDevice = new DeviceRouter(Device.DeviceType.OMB_SLAVE, e.Device);
                    break;
                case GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.ROUTER:
                case GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.ROUTER_LIGHT:
                    // A router reported again with the RS232 serial reuses the existing object, so
                    // its RS232 flag and state are kept.
                    if (Rs232Device != null && e.Device.SerialNumber == Rs232Device.Serialnumber)
                        iDevice = Rs232Device;
                    else
                        iDevice = new DeviceRouter(Device.DeviceType.ROUTER, e.Device);
                    break;
                // OMT leaves iDevice null, so it goes to the handheld branch below and becomes
                // type OMT.
                case GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMT:
                    break;
                case GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.ROUTER_OMT: iDevice = new DeviceTerminal(e.Device);
                    break;
                case GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMT_BASE: iDevice = new DeviceTerminal(e.Device);
                    break;
            }
            if (iDevice != null)
            {
                // A router whose serial equals the RS232 device's serial joins neither role list
                // here.
                if (_rs232Device == null)
                {
                    ZalmetroLog.WriteLine("NEW RS232Device: " + iDevice.Serialnumber);
                    _rs232Device = iDevice;
                    _rs232Device.IsRs232Device = true;
                }
                else
                    if (Rs232Device.Serialnumber != iDevice.Serialnumber)
                        Rs485Devices.Add(iDevice);

                // Rebinds the driver device even when the object was already listed.
                iDevice.setOmanDRVRouterDevice(e.Device);
                bool isAlreadyInList = false;
                foreach (DeviceRouter router in _detectedOMBs)
                {
                    if (router.Serialnumber == iDevice.Serialnumber)
                    {
                        ZalmetroLog.WriteLine("Device " + iDevice.Serialnumber + " is already in list");
                        isAlreadyInList = true;
                        break;
                    }
                }
                // Only the first report of a serial is announced and asked for its version;
                // repeated reports only refresh the binding above.
                if (isAlreadyInList == false)
                {
                    _detectedOMBs.Add(iDevice);
                    ZalmetroLog.WriteLine("_detectedOMBs: ");
                    foreach (Device d in _detectedOMBs)
                        ZalmetroLog.WriteLine("     " + d.Category + " " + d.Serialnumber + " NrDevice "+ d.NrOfDevice);
                    fireNewRouterEvent(iDevice.Serialnumber);
                    ZalmetroLog.WriteLine("request version of router " + iDevice.Serialnumber);
                    iDevice.requestingVersionNumber();
                }
                // Inspection is re-evaluated after every router report, whether or not it is a
                // repeat.
                CheckNetworkInspection(false);
                return;
            }
            else
            {
                if (e.Device.DeviceType == GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.MAX)
                {
                    type = Device.DeviceType.MAX;
                }
                if (e.Device.DeviceType == GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.LEO)
                {
                    type = Device.DeviceType.LEO;
                }
                if (e.Device.DeviceType == GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.LEO_2)
                {
                    type = Device.DeviceType.LEO_2;
                }
                if (e.Device.DeviceType == GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.DON)
                {
                    type = Device.DeviceType.DON;
                }
                if (e.Device.DeviceType == GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.OMT)
                {
                    type = Device.DeviceType.OMT;
                }
                if (e.Device.DeviceType == GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType.SOL)
                {
                    type = Device.DeviceType.HERMES;
                }
                // Devices of an unknown kind are only logged.
                if (type != Device.DeviceType.UNDEFINED)
                {
                    DeviceHandheld device = null;
                    if (type == Device.DeviceType.HERMES)
                        device = new DeviceHermes(type, e.Device.SerialNumber, 0);
                    else
                        device = new DeviceHandheld(type, e.Device.SerialNumber, 0);
                    // Each listed entry with the same serial is announced as disappeared and
                    // removed before the new object is added, so the list holds the newest report.
                    for (int i = 0; i < _devicelist.Count; i++)
                    {
                        if (_devicelist[i].Serialnumber == device.Serialnumber)
                        {
                            this.fireDeviceDisappearedEvent(_devicelist[i]);
                            this._devicelist.Remove(_devicelist[i]);
                        }
                    }
                    this._devicelist.Add(device);
                    device.IDevice = e.Device;
                }
                else
                {
                    ZalmetroLog.WriteLine("eldaTor device UNKNOWN!! (received=" + e.Device.ToString() + ")");
                }
            }
        }

        /// <summary>
        /// Calls each device's own fireDeviceDisappearedEvent, then empties the list.
        /// </summary>
        private void clearDeviceList()
        {
            foreach (Device device in this._devicelist)
            {
                device.fireDeviceDisappearedEvent();
            }
            this._devicelist.Clear();
        }
        /// <summary>
        /// Raises this class's disappeared event for each router while it is still listed. The
        /// instance check in fireDeviceDisappearedEvent therefore finds the same object and lets
        /// the event through. The list is emptied afterwards.
        /// </summary>
        private void clearOMBList()
        {
            foreach (Device device in this._detectedOMBs)
            {
                this.fireDeviceDisappearedEvent(device);
            }
            this._detectedOMBs.Clear();
        }


        /// <summary>
        /// A Sol that is normal or in communication_error has its alive checking switched on before
        /// subscribers are told.
        /// </summary>
        public void fireDeviceAppearedEvent(Device device)
        {
            ZalmetroLog.WriteLine("fireDeviceAppearedEvent " + device.Serialnumber + " NrDevice " + device.NrOfDevice);
            if (device is DeviceHermes && (device.Status == Device.Stati.communication_error || device.Status == Device.Stati.normal))
            {
                ((DeviceHermes)device).CheckAlive = true;
            }
            if (DeviceAppearedEvent != null)
                DeviceAppearedEvent(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Raises DeviceDisappearedEvent unless the device is a router and a different router
        /// instance with its serial is listed at that moment.
        /// </summary>
        public void fireDeviceDisappearedEvent(Device device)
        {
            ZalmetroLog.WriteLine("fireDeviceDisappearedEvent " + device.Serialnumber + " NrDevice " + device.NrOfDevice + " DeviceDisappearedEvent="+(DeviceDisappearedEvent == null ? "null": "set"));
            // A router back within its ten seconds is listed under a new instance: the old
            // instance's pending checks remove nothing.
            DeviceRouter listed = device is DeviceRouter ? router4serial(device.Serialnumber) : null;
            if (listed != null && listed != device)
                return;
            if (DeviceDisappearedEvent != null)
                DeviceDisappearedEvent(this, new DeviceEventArgs(device));
        }

        public void fireBLYUploadedEvent(Device device)
        {
            if (this.BLYUploadedEvent != null)
            {
                this.BLYUploadedEvent(this, new DeviceEventArgs(device));
            }
        }

        /// <summary>
        /// Each successful connect resets the router roles, so the first router reported next
        /// becomes the RS232 device. Shutdown is then reported as allowed and inspection is
        /// re-evaluated before Connected is announced.
        /// </summary>
        private void oman_Connected(object sender, EventArgs e)
        {
            ZalmetroLog.log(ZalmetroLog.LogType.ConnectionDetails, "We have a connection to the GALVONIA System.");
            _rs232Device = null;
            _rs485Devices.Clear();
            fireShutdwonAllowedEvent(false);
            CheckNetworkInspection(false);
            if (this.EldaTorStateChanged != null)
                this.EldaTorStateChanged(this, new EldaTorStateChangedEventArgs(EldaTorState.Connected));
        }

        /// <summary>
        /// Translates ResetNetwork, and TryBaudrate with its baud rate, into state events. Other
        /// connecting states raise nothing.
        /// </summary>
        private void _omanFacade_ConnectingStateChanged(object sender, ConnectingEventArgs e)
        {
            if (this.EldaTorStateChanged != null)
            {
                EldaTorStateChangedEventArgs args = null;
                switch (e.State)
                {
                    case ConnectingState.ResetNetwork: args = new EldaTorStateChangedEventArgs(EldaTorState.ResetNetwork); break;
                    case ConnectingState.TryBaudrate: args = new EldaTorStateChangedEventArgs(EldaTorState.TryBaudrate, e.Baudrate); break;
                }
                if (args != null)
                    this.EldaTorStateChanged(this, args);
            }
        }
        #endregion
    }
}
