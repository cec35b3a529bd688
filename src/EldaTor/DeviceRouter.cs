/*
 * Models one networked device reached through a classic driver device, and identifies it by a
 * chain of one-byte router instructions while tracking its status, RF channel, licence data and
 * liveness. SendRouterInstruction records which reply is awaited in the communication state and
 * arms a watchdog whose callback argument is that state's number. onReceivedTelegram dispatches
 * each Type0 reply by that state and starts the next request. A typical chain is version (0x82),
 * then OMB type or special router type (both 0x84), then RF channel (0x83) and, for newer OMB2
 * firmware, OMB2 type (0x8E), ending in normal status with check-alive enabled.
 * ZalmetroTimerElapsed handles every watchdog expiry, the check-alive loop, the cable test and
 * delayed disappearance. Firmware file names and network versions are derived from the device,
 * router and OMB type found during identification.
 */
using System;
using System.IO;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using AlroVo;
using EldaTor.Columbus;

namespace EldaTor
{
    /// <summary>
    /// Routers, OMBs and OMTs all use this class. handleOmbTypeUpdating rewrites _devicetype from
    /// the reported OMB type, so code that branches on Devicetype sees the refined type only after
    /// that reply. Timer expiries arrive through IZalmetroTimerUser.
    /// </summary>
    public class DeviceRouter : Device, IZalmetroTimerUser
    {
        /// <summary>
        /// Placeholder version set by the constructor. The NoComm branch of onReceivedTelegram
        /// compares Version with it to decide whether an OMB or OMT still needs its version
        /// requested.
        /// </summary>
        public const string unknownVersion = "?.?.?";
		
        /// <summary>
        /// Watchdog time in milliseconds for every request sent by SendRouterInstruction, for the
        /// RF-channel set command and for each router check-alive round.
        /// </summary>
        private const int timeoutCheckAlive = 5000;
        /// <summary>
        /// Compared with the OMB2 version computed as major*1000+minor in handleOmbTypeUpdating.
        /// Version 5.85 gives 5*1000+85 = 5085, the first value that gets the 0x8E OMB2-type
        /// request.
        /// </summary>
        private const int lowestVersionToUnderstandCommand0x8e = 5085;

        /// <summary>
        /// Queried only after handleSpecialRouterCheck has classified the router as Columbus, to
        /// fill _columbusType.
        /// </summary>
        private IColumbusDriver _columbusDriver;
        public delegate void IDCodeAvailable(object sender, EventArgs e);
		
        /// <summary>
        /// Normal is the default, and it is also the result when the special-router reply is too
        /// short or carries an unlisted code. The other values come from handleSpecialRouterCheck
        /// and feed IsColumbus, IsRouter2 and IsRouterP1230.
        /// </summary>
        public enum RouterTypes
        {
            Normal = 0,
            ColumbusSingleMode,
            ColumbusRoutingMode,
            ColumbusUnknownMode,
            Router2SingleMode,
            Router2LightMode,
            Router2FullMode,
            Router2UndetectedMode,
            Router2UnknownMode,
            Router2N3000,
            RouterP1230SingleMode,
            RouterP1230LightMode,
            RouterP1230FullMode,
            RouterP1230UndetectedMode,
            RouterP1230UnknownMode,
        }

        /// <summary>
        /// Set by handleOmbTypeUpdating from the OMB-type reply. Unknown remains until that reply
        /// arrives, and GetFirmwareFilename returns null for both Unknown and OMB1.
        /// </summary>
        public enum OMBTypes
        {
            Unknown,
            OMB1,
            OMB2,
            OMB3
        }

        /// <summary>
        /// Firmware thresholds from which GetNetworkVersion reports network version 1.1 instead of
        /// 1.0, for OMB2, Router2 and plain routers in that order.
        /// </summary>
        private readonly Version firstOMB2Net11Firmware = new Version(7, 60);
        private readonly Version firstRouter2Net11Firmware = new Version(21, 12);
        private readonly Version firstRouterNet11Firmware = new Version(7, 58);

        private RouterTypes _routerType = RouterTypes.Normal;
        private OMBTypes _ombType = OMBTypes.Unknown;
        private bool _OMNetDowngrade = false;
        /// <summary>
        /// Set from the OMB2-type reply. UpdateMode uses it to choose the TD145Slash5 update path.
        /// </summary>
        private bool _isTD145Slash5 = false;
        /// <summary>
        /// True only when the OMB2 firmware version reaches lowestVersionToUnderstandCommand0x8e.
        /// After the RF-channel reply it decides whether the chain ends or goes on with the 0x8E
        /// request.
        /// </summary>
        private bool _deviceUnderstandsCommand0x8e = false;
        /// <summary>
        /// Filled from bytes 4 and 5 of the special-router reply, and only for Router2 and P1230
        /// types. Otherwise both stay 0.
        /// </summary>
        private byte _hardwareFunction = 0;
        private byte _hardwareVersion = 0;
        protected string networkaddress;
        /// <summary>
        /// Driver device that carries every outgoing telegram; its ReceivedTelegram event feeds
        /// onReceivedTelegram. Most senders here do nothing while it is null.
        /// </summary>
        private IDevice _omanDRVdevice;
        /// <summary>
        /// Raised by handleLicenseUpdating after an accepted 23-byte reply. The cable test
        /// subscribes to it to drive its polling loop.
        /// </summary>
        public event IDCodeAvailable IDCodeAvailableEvent;
        public event EventHandler<MaxNumberOfChildDevicesChangedEventArgs> MaxNumberOfChildDevicesChanged;
        public event DeviceEventHandler RouterTypeDetermined;
        /// <summary>
        /// Demo time, internal id, child-device limit and demo mode are all filled from the 23-byte
        /// reply parsed in handleLicenseUpdating. The licence key is set from outside through
        /// LicenseKey.
        /// </summary>
        private int _demoTime = 0;
        /// <summary>
        /// Read by downloadLicenceKey, which indexes bytes 0 to 7.
        /// </summary>
        private byte[] _licenceKey = null;
        private byte[] _internalId = null;
        private int _maxNumberOfChildDevices = 0;
        private bool _demoMode = false;
        /// <summary>
        /// Last RF channel number, either requested through Channel or reported back by the device.
        /// </summary>
        private int _channel = 0;
        /// <summary>
        /// Only RS232 devices run the check-alive loop and raise the RS232 communication error
        /// after repeated silence.
        /// </summary>
        private bool _isRs232Device = false;
        private ColumbusType _columbusType;

        /// <summary>
        /// Names the reply currently awaited. Its numeric value (NoComm = 0 up to
        /// RequestSpecialRouterType = 8) is also passed as the watchdog callback argument, so
        /// ZalmetroTimerElapsed can tell which request timed out. The callback values 97, 98 and
        /// 200 lie outside this range.
        /// </summary>
        private enum CommStates
        {
            NoComm,
            CheckAlive,
            CableTest,
            RequestIdCode,
            RequestOMBType,
            RequestOMB2Type,
            RequestVersionNumber,
            RequestRFChannel,
            RequestSpecialRouterType
        }

        /// <summary>
        /// Written through the _communicationState property, which logs every change.
        /// CurrentCommState exposes it as the int passed to the timer.
        /// </summary>
        private CommStates _communicationStateX = CommStates.NoComm;

        /// <summary>
        /// Time of the last Type0 telegram, including ACK, NAK, keyboard and login telegrams.
        /// Starting at DateTime.MaxValue makes the elapsed time negative, so the check-alive
        /// watchdog cannot report silence before the first telegram arrives.
        /// </summary>
        private DateTime _communicationHappened = DateTime.MaxValue;
        /// <summary>
        /// Gates the check-alive loop. Change it through CanCheckAlive so that the loop starts or
        /// stops.
        /// </summary>
        private bool _canCheckAlive = false;
        private bool _preventCheckAlive = false;
        /// <summary>
        /// Counts consecutive silent check-alive rounds of an RS232 device. The RS232 error fires
        /// once the count exceeds 2, which is on the third silent round.
        /// </summary>
        private int nrNotAlive = 0;

        /// <summary>
        /// Uses a default ColumbusDriver whose log output goes to ZalmetroLog.
        /// </summary>
        public DeviceRouter(DeviceType devicetype, IDevice iDevice)
            : this(devicetype, iDevice, new ColumbusDriver(new columbusDriverLogger()))
        {
        }

        /// <summary>
        /// Takes the Columbus driver as a parameter, so another IColumbusDriver can be supplied.
        /// Only a ROUTER starts in versionnumber_updating; every other type starts uninitialized.
        /// No telegram is sent here; the driver device is attached later with
        /// setOmanDRVRouterDevice.
        /// </summary>
        internal DeviceRouter(DeviceType devicetype, IDevice iDevice, IColumbusDriver columbusDriver)
        {
            ZalmetroLog.WriteLine("DeviceRouter(" + iDevice.SerialNumber + ")");
            SetSerialNumber = iDevice.SerialNumber;
            _devicetype = devicetype;
            _columbusDriver = columbusDriver;
            if (devicetype == DeviceType.ROUTER)
            {
                _status = Stati.versionnumber_updating;
                _communicationState = CommStates.NoComm;
            }
            else
            {
                _status = Stati.uninitialized;
            }
            Version = unknownVersion;
            // Paired with the CheckNetworkInspection(false) calls made once the special-router or
            // OMB2-type reply has been handled.
            LibManager.EldaTorInstance.CheckNetworkInspection(true);
        }
        public override Version NetworkVersion
        {
            get { return GetNetworkVersion(DeviceVersion); }
        }

        public override Version AvailableNetworkVersion
        {
            get { return GetNetworkVersion(AvailableFirmwareVersion); }
        }

        /// <summary>
        /// OMB_3 is always 1.1, and OMB_2 is 1.1 from firmware 7.60. For routers, Router2 types
        /// need 21.12, while routers that are neither Router2 nor P1230 need 7.58. Everything else
        /// is 1.0. Example: a plain router at 7.58 gets 1.1, but a Router2 at 7.58 gets 1.0 because
        /// its threshold is 21.12.
        /// </summary>
        private Version GetNetworkVersion(Version firmwareVersion)
        {
            if (Devicetype == DeviceType.OMB_2 && firmwareVersion >= firstOMB2Net11Firmware)
                return new Version(1, 1);
            if (Devicetype == DeviceType.OMB_3)
                return new Version(1, 1);
            // ROUTER
            if (Devicetype == DeviceType.ROUTER)
            {
                if (IsRouter2 && firmwareVersion >= firstRouter2Net11Firmware)
                    return new Version(1, 1);
                // Columbus routers also pass this test because they are neither Router2 nor P1230,
                // so they share the plain router threshold.
                if (!IsRouter2 && !IsRouterP1230 && firmwareVersion >= firstRouterNet11Firmware)
                    return new Version(1, 1);
            }
            return new Version(1, 0);
        }
        
        public RouterTypes RouterType
        {
            get { return _routerType; }
            set { _routerType = value; }
        }

        public bool OMNetDowngrade
        {
            get { return _OMNetDowngrade; }
            set { _OMNetDowngrade = value; }
        }

        /// <summary>
        /// Covers every Router2 mode, including N3000.
        /// </summary>
        public bool IsRouter2
        {
            get
            {
                return _routerType == RouterTypes.Router2FullMode ||
                       _routerType == RouterTypes.Router2LightMode ||
                       _routerType == RouterTypes.Router2SingleMode ||
                       _routerType == RouterTypes.Router2UndetectedMode ||
                       _routerType == RouterTypes.Router2UnknownMode ||
					   _routerType == RouterTypes.Router2N3000;
            }
        }

        public bool IsRouterP1230
        { 
            get
			{
                return _routerType == RouterTypes.RouterP1230FullMode ||
                       _routerType == RouterTypes.RouterP1230LightMode ||
                       _routerType == RouterTypes.RouterP1230SingleMode ||
                       _routerType == RouterTypes.RouterP1230UndetectedMode ||
                       _routerType == RouterTypes.RouterP1230UnknownMode;
			}
        }

        public byte HardwareFunction
        {
            get { return _hardwareFunction; }
        }

        public byte HardwareVersion
        {
            get { return _hardwareVersion; }
        }

        public OMBTypes OMBType
        {
            get { return _ombType; }
            internal set { _ombType = value; }
        }

        /// <summary>
        /// Assigning null first detaches onReceivedTelegram from the current device. Assigning a
        /// non-null device does not subscribe it, so a device that should deliver replies is
        /// attached with setOmanDRVRouterDevice.
        /// </summary>
        public IDevice OmanDRVdevice
        {
            get { return _omanDRVdevice; }
            set
            {
                if (value == null)
                    ((IClassicDevice)_omanDRVdevice).ReceivedTelegram -= new EventHandler<ReceivedTelegramEventArgs>(onReceivedTelegram);
                _omanDRVdevice = value;
            }
        }

        /// <summary>
        /// Returns the version string of the first Online entry for this device type. For ROUTER
        /// the entry must also match Columbus, Router2 or Router, and P1230 routers fall under
        /// Router. Returns an empty string when nothing matches.
        /// </summary>
        public override string AvailableVersion
        {
            get
            {
                foreach (var availableFirmwareVersion in ClassicFWUpdater._availableFirmwareVersions)
                {
                    if (availableFirmwareVersion._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.Online)
                        if (availableFirmwareVersion._deviceType == Devicetype)
                        {
                            if (Devicetype == DeviceType.ROUTER)
                            {
                                FWNetworkDeviceType networkDeviceType;
                                if (IsColumbus) networkDeviceType = FWNetworkDeviceType.Columbus;
                                else if (IsRouter2) networkDeviceType = FWNetworkDeviceType.Router2;
                                else networkDeviceType = FWNetworkDeviceType.Router;
                                if (availableFirmwareVersion._networkDeviceType == networkDeviceType)
                                    return availableFirmwareVersion.galvoniaVersionString();
                            }
                            else
                            {
                                return availableFirmwareVersion.galvoniaVersionString();
                            }
                        }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the absolute pathname of the firmware file or null
        /// </summary>
        /// <param name="downgradePath"></param>
        /// <returns></returns>
        public virtual string GetAbsoulteFirmwarePathname(bool downgradePath)
        {
            string relativeFWFilename = GetRelativeFirmwareFilename(downgradePath);
            if (String.IsNullOrEmpty(relativeFWFilename)) return null;
            string fwFilename = Path.Combine(EldaTor.getFirmwarePath(), relativeFWFilename);
            if (_devicetype == DeviceType.OMB_3)
            {
                // take first file found
                var files = Directory.GetFiles(Path.GetDirectoryName(fwFilename), Path.GetFileName(fwFilename));
                if (files.Length > 0)
                    fwFilename = files[0];
            }
            ZalmetroLog.WriteLine("Firmwarefile for " + _devicetype + ": " + fwFilename);
            return fwFilename;
        }

        /// <summary>
        /// Returns the relative pathname of the firmware file or null
        /// </summary>
        /// <param name="downgradePath"></param>
        /// <returns></returns>
        public virtual string GetRelativeFirmwareFilename(bool downgradePath)
        {
            string relativeFWPath = GetRelativeFirmwarePath();
            string fwFilename = GetFirmwareFilename();
            if (!String.IsNullOrEmpty(relativeFWPath) && !String.IsNullOrEmpty(fwFilename))
            {
                if (downgradePath) relativeFWPath = Path.Combine(relativeFWPath, "OMNet10");
                return Path.Combine(relativeFWPath, fwFilename);
            }
            return null;
        }

        /// <summary>
        /// OMT master and slave share one folder; any other value returns null.
        /// </summary>
        public static string GetRelativeFirmwarePath(FWNetworkDeviceType deviceType)
        {
            switch (deviceType)
            {
                case FWNetworkDeviceType.Columbus:
                    return "Router2Columbus";
                case FWNetworkDeviceType.OMB2:
                    return "OMB_2";
                case FWNetworkDeviceType.OMB3:
                    return "OMB_3";
                case FWNetworkDeviceType.Router:
                    return "Router";
                case FWNetworkDeviceType.Router2:
                    return "Router2";
                case FWNetworkDeviceType.OMB:
                    return "OMB";
                case FWNetworkDeviceType.OMT_Master:
                case FWNetworkDeviceType.OMT_Slave:
                    return "OMT";
            }
            return null;
        }

        /// <summary>
        /// Columbus is checked first and uses the static mapping. An OMB whose type is not OMB1,
        /// including Unknown, uses the Devicetype name plus a separator, for example "OMB_3\". A
        /// Normal router uses "ROUTER\" and any other router type uses "ROUTER2\". Returns null for
        /// OMB1, for other driver device types and when no device is attached.
        /// </summary>
        public string GetRelativeFirmwarePath()
        {
            if (OmanDRVdevice != null)
            {
                if (IsColumbus)
                    return GetRelativeFirmwarePath(FWNetworkDeviceType.Columbus);
                if (OmanDRVdevice.DeviceType == GALVONIADeviceType.OMB ||
                    OmanDRVdevice.DeviceType == GALVONIADeviceType.OMB_SLAVE)
                {
                    if (OMBType != DeviceRouter.OMBTypes.OMB1)
                    {
                        return Devicetype + Path.DirectorySeparatorChar.ToString();
                    }
                }

                if (OmanDRVdevice.DeviceType == GALVONIADeviceType.ROUTER ||
                    OmanDRVdevice.DeviceType == GALVONIADeviceType.ROUTER_LIGHT)
                {
                    if (RouterType == RouterTypes.Normal)
                        return Devicetype + Path.DirectorySeparatorChar.ToString();
                    return Devicetype + "2" + Path.DirectorySeparatorChar.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up the image name in the app settings by type. The OMB check comes before the
        /// Columbus check here. OMB1 and Unknown give null, which makes GetRelativeFirmwareFilename
        /// return null as well.
        /// </summary>
        public string GetFirmwareFilename()
        {
            if (OmanDRVdevice != null)
            {
                if (OmanDRVdevice.DeviceType == GALVONIADeviceType.OMB ||
                    OmanDRVdevice.DeviceType == GALVONIADeviceType.OMB_SLAVE)
                {
                    switch (OMBType)
                    {
                        case OMBTypes.OMB2:
                            return EldaTor._appSettings["updateable_OMB_2_image"];
                        case OMBTypes.OMB3:
                            return EldaTor._appSettings["updateable_OMB_3_image"];
                    }
                }
                else if (IsColumbus)
                {
                    return EldaTor._appSettings["updateable_COLUMBUS_image"];
                }
                else if (OmanDRVdevice.DeviceType == GALVONIADeviceType.ROUTER ||
                         OmanDRVdevice.DeviceType == GALVONIADeviceType.ROUTER_LIGHT)
                {
                    if (RouterType == RouterTypes.Normal)
                        return EldaTor._appSettings["updateable_ROUTER_image"];
                    return EldaTor._appSettings["updateable_ROUTER2_image"];
                }
            }
            return null;
        }
        
        public bool FWFileExists
        {
            // File.Exists returns false for null, so a device with no firmware name reports false.
            get { return File.Exists(GetAbsoulteFirmwarePathname(false)); }
        }

        public bool OMNet11FWFileExists
        {
            get
            {
                string absoluteFWFilename = GetAbsoulteFirmwarePathname(false);
                if (!String.IsNullOrEmpty(absoluteFWFilename)) return File.Exists(absoluteFWFilename);
                return false;
            }
        }

        public int DemoTime
        {
            get { return _demoTime; }
        }

        public bool isValidLicenseKey(String licensekey)
        {
            ZalmetroLog.WriteLine("Magic happens here: DeviceRouter::isValidLicense - to be implemented by Jordan");
            return true;
        }

        /// <summary>
        /// Parses pairs of hex digits, so "0A1F" becomes {0x0A, 0x1F}. An odd length returns null,
        /// and a non-hex character makes Byte.Parse throw a FormatException.
        /// </summary>
        private byte[] toByteArray(String str)
        {
            byte[] result = null;
            if (str.Length % 2 == 0)
            {
                result = new byte[str.Length / 2];
                for (int len = 0; len < str.Length / 2; len++)
                {
                    result[len] = Byte.Parse(str.Substring(len * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }
            }
            return result;
        }
		
        /// <summary>
        /// Sends 0x0E followed by the first eight key bytes with each pair swapped, in the order
        /// 1,0,3,2,5,4,7,6. If the change to license_updating throws, nothing is sent. No reply
        /// state or watchdog is armed.
        /// </summary>
        public void downloadLicenceKey()
        {
            if (_licenceKey.Length != 0)
            {
                var telegram = new byte[1 + _licenceKey.Length];

                telegram[0] = 0x0E;
                telegram[1] = _licenceKey[1];
                telegram[2] = _licenceKey[0];
                telegram[3] = _licenceKey[3];
                telegram[4] = _licenceKey[2];
                telegram[5] = _licenceKey[5];
                telegram[6] = _licenceKey[4];
                telegram[7] = _licenceKey[7];
                telegram[8] = _licenceKey[6];
                try
                {
                    Status = Device.Stati.license_updating;
                }
                catch (Exception e)
                {
                    ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + e.ToString());
                    return;
                }
                ((IClassicDevice)_omanDRVdevice).Commands.SendSequence(telegram);
                _omanDRVdevice.Transmit();
            }
        }
        public byte[] LicenseKey
        {
            get { return _licenceKey; }
            set { _licenceKey = value; }
        }

        /// <summary>
        /// Encodes the character as ISO-8859-1. A character outside that range becomes '?' (63)
        /// through the encoder's default replacement fallback.
        /// </summary>
        public static byte Asc(char src)
        {
            byte[] array = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(src + "");
            return array[0];
        }

        /// <summary>
        /// Turns the 12 stored bytes into 24 uppercase hex digits, so a first byte of 0xAB starts
        /// the string with "AB". Null or any other length gives "".
        /// </summary>
        public string InternalId
        {
            get
            {
                if (_internalId != null && _internalId.Length == 12)
                {
                    string result = _internalId[0].ToString("x2");
                    result += _internalId[1].ToString("x2");
                    result += _internalId[2].ToString("x2");
                    result += _internalId[3].ToString("x2");
                    result += _internalId[4].ToString("x2");
                    result += _internalId[5].ToString("x2");
                    result += _internalId[6].ToString("x2");
                    result += _internalId[7].ToString("x2");
                    result += _internalId[8].ToString("x2");
                    result += _internalId[9].ToString("x2");
                    result += _internalId[10].ToString("x2");
                    result += _internalId[11].ToString("x2");
                    return result.ToUpper();
                }
                else
                {
                    return "";
                }
            }
        }

        public int MaxNumberOfChildDevices
        {
            get { return _maxNumberOfChildDevices; }
        }
        public bool isDemoMode()
        {
            return _demoMode;
        }

        /// <summary>
        /// The value is always stored, but a telegram goes out only when the status is normal. In
        /// that case the status moves to rfchannelnumber_updating first, and if that throws nothing
        /// is sent. In any other status the channel is only stored.
        /// </summary>
        public int Channel
        {
            get { return _channel; }
            set
            {
                ZalmetroLog.log(ZalmetroLog.LogType.ChannelChanging, "Kanalwechsel initialisiert");
                _channel = value;
                if (Status == Device.Stati.normal)
                {
                    ZalmetroLog.log(ZalmetroLog.LogType.ChannelChanging, "Channel::setting state to changing");
                    try
                    {
                        Status = Device.Stati.rfchannelnumber_updating;
                    }
                    catch (Exception e)
                    {
                        ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + e.ToString());
                        return;
                    }
                    tryToSetRFChannelNumber(value);
                }
                else
                {
                    ZalmetroLog.log(ZalmetroLog.LogType.ChannelChanging, "Channel::setting, mode was not 'normal'...");
                }
            }
        }

        internal bool IsRs232Device
        {
            get { return _isRs232Device; }
            set { _isRs232Device = value; }
        }
        /// <summary>
        /// True for all three Columbus modes.
        /// </summary>
        public bool IsColumbus
        {
            get { return RouterType == RouterTypes.ColumbusRoutingMode || RouterType == RouterTypes.ColumbusSingleMode || RouterType == RouterTypes.ColumbusUnknownMode; }
        }

        public IColumbusDriver ColumbusDriver
        {
            get
            {
                return _columbusDriver;
            }
        }

        public ColumbusType ColumbusType
        {
            get
            {
                return _columbusType;
            }
        }

        /// <summary>
        /// Current state as an int, passed as the watchdog callback argument.
        /// </summary>
        private int CurrentCommState
        {
            get { return (int)_communicationStateX; }
        }

        private CommStates _communicationState
        {
            get { return _communicationStateX; }
            set { 
                _communicationStateX = value;
                ZalmetroLog.WriteLine(Serialnumber + " Set _communicationState=" + _communicationStateX);
            }
        }
        /// <summary>
        /// Removing before adding means that repeated calls with the same device leave a single
        /// subscription. The handler on a different, previously set device is not removed here.
        /// </summary>
        public void setOmanDRVRouterDevice(IDevice device)
        {
            _omanDRVdevice = device;
            ((IClassicDevice)device).ReceivedTelegram -= new EventHandler<ReceivedTelegramEventArgs>(onReceivedTelegram);
            ((IClassicDevice)device).ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(onReceivedTelegram);
        }

        /// <summary>
        /// Sends 0x01 plus the channel. The byte cast keeps only the low 8 bits, so 300 becomes 44.
        /// The 97 watch armed here is replaced right away when initRFChannelCacheUpdate reaches
        /// SendRouterInstruction, so the channel read-back is what is watched. The 97 watch stays
        /// only if the status change in initRFChannelCacheUpdate throws, and its expiry then lands
        /// in the default branch of ZalmetroTimerElapsed.
        /// </summary>
        private void tryToSetRFChannelNumber(int targetChannelNumber)
        {
            ZalmetroLog.WriteLine("_omanDRVdevice=" + ( _omanDRVdevice == null ? "null" : _omanDRVdevice.SerialNumber.ToString()));
            if (_omanDRVdevice != null)
            {
                ZalmetroTimer.StopWatching(this);
                var telegram = new byte[2];
                telegram[0] = 0x01;
                telegram[1] = (byte)targetChannelNumber;
                ((IClassicDevice) _omanDRVdevice).Commands.SendSequence(telegram);
                _omanDRVdevice.Transmit();
                ZalmetroTimer.Watch(this, timeoutCheckAlive, 97);
                initRFChannelCacheUpdate();
            }
        }

        /// <summary>
        /// Sets rfchannelnumber_updating, sends 0x83 and raises the state-changed event. The reply
        /// is handled in the RequestRFChannel branch of onReceivedTelegram.
        /// </summary>
        public void initRFChannelCacheUpdate()
        {
            ZalmetroLog.WriteLine("_omanDRVdevice=" + (_omanDRVdevice == null ? "null" : _omanDRVdevice.SerialNumber.ToString()));
            if (_omanDRVdevice != null)
            {
                try
                {
                    Status = Device.Stati.rfchannelnumber_updating;
                }
                catch (Exception e)
                {
                    ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + e.ToString());
                    return;
                }
                ZalmetroLog.log(ZalmetroLog.LogType.ChannelChanging, "Channel::setting state to changing");
                requestRFChannelNumber();
                LibManager.EldaTorInstance.fireStateChangedEvent(this);
            }
        }

        /// <summary>
        /// Accepts only a router instruction with exactly one data byte, so 0x0C gives channel 12.
        /// It returns false for any other shape or when setting normal status throws. The caller
        /// has already stopped the watchdog, so after a false result the state stays
        /// RequestRFChannel until another telegram arrives.
        /// </summary>
        private bool processChannelUpdating(IDevice dev, ITelegramType0 typ0)
        {
            ZalmetroLog.WriteLine(Serialnumber + " Instruction: " + typ0.Instruction + " typ0.Data.RawData.Length=" + typ0.Data.RawData.Length);
            if (
                typ0.Instruction == Type0_Instruction.XMT_ROUTER_INSTR &&
                typ0.Data.RawData.Length == 1
                )
            {
                ZalmetroLog.log(ZalmetroLog.LogType.ChannelChanging, "deviceRouter:: THE CHANNEL OF OMB " + dev.SerialNumber + " is " + typ0.Data.RawData[0].ToString());
                int newChannel = typ0.Data.RawData[0];

                ZalmetroLog.WriteLine(Serialnumber + " channel=" + _channel + " newChannel=" + newChannel);

                if (_channel == 0 && newChannel > 0)
                {
                    _channel = newChannel;
                }
                _channel = newChannel;

                try
                {
                    Status = Device.Stati.normal;
                }
                catch (Exception e)
                {
                    ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + e.ToString());
                    return false;
                }
                return true;
            }
            else
                return false;
        }

        public string LogId
        {
            get { return "Router " + Serialnumber.ToString(); }
        }

        /// <summary>
        /// CheckAlive expiries are ignored while check-alive is disabled. An OMB2-type timeout is
        /// taken as an older OMB2, so the device goes to normal and check-alive is enabled. 200
        /// comes from DelayDisappearance, and 98 sets a communication error. Every other value,
        /// including the remaining request states and 97 from tryToSetRFChannelNumber, also sets a
        /// communication error.
        /// </summary>
        public void ZalmetroTimerElapsed(int callbackArg)
        {
            ZalmetroLog.WriteLine(Serialnumber + " ZalmetroTimerElapsed(" + ((CommStates) callbackArg) + ")");
            switch (callbackArg)
            {
                case (int) CommStates.CableTest:
                    watchdogCableTest_Elapsed();
                    break;
                case (int) CommStates.CheckAlive:
                    if (!_canCheckAlive)
                        return;
                    watchdogCheckAlive_Elapsed();
                    break;
                case (int)CommStates.RequestOMB2Type:
                    ZalmetroLog.WriteLine("request OMB2 type timed out -> assume old OMB2");
                    Status = Stati.normal;
                    CanCheckAlive = true;
                    break;
                case 98:
                    Status = Stati.communication_error;
                    break;
                case 200:
                    ZalmetroLog.WriteLine("" + this + " disappeared 10 seconds ago, now removed it from OMSC");
                    fireDeviceDisappearedEvent();
                    break;
                default :
                    Status = Stati.communication_error;
                    break;
            }
        }

        /// <summary>
        /// Acts only when the value actually changes. Turning it on starts the loop only for a
        /// non-prevented RS232 device; any other change stops this device's timer watch.
        /// </summary>
        internal bool CanCheckAlive
        {
            set {
                ZalmetroLog.WriteLine("Device " + Serialnumber + " _canCheckAlive=" + _canCheckAlive + " _preventCheckAlive=" + _preventCheckAlive + " new _canCheckAlive=" + value + " _isRs232Device=" + _isRs232Device);
                if (_canCheckAlive != value)
                {
                    _canCheckAlive = value;
                    if (_isRs232Device && _canCheckAlive && !_preventCheckAlive)
                    {
                        ZalmetroLog.WriteLine("Do check alive of deice " + Serialnumber);
                        _communicationState = CommStates.CheckAlive;
                        DoCheckAlive();
                    }
                    else
                    {
                        ZalmetroLog.WriteLine("Stop check alive of device " + Serialnumber);
                        ZalmetroTimer.StopWatching(this);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only for an enabled RS232 device whose state is CheckAlive or NoComm. A router is
        /// not polled: only a 5 s watch is armed, so its freshness depends on telegrams arriving
        /// anyway. Other types send the 0x82 version request in CheckAlive state. Its reply only
        /// logs in onReceivedTelegram, which has already stamped _communicationHappened.
        /// </summary>
        private void DoCheckAlive()
        {
            ZalmetroLog.WriteLine("DoCheckAlive() " + Serialnumber + " isRs232Device=" + _isRs232Device + " _canCheckAlive=" + _canCheckAlive + " _communicationState=" + _communicationState);
            if (_isRs232Device && _canCheckAlive && (_communicationState == CommStates.CheckAlive || _communicationState == CommStates.NoComm))
            {
                if (_devicetype == DeviceType.ROUTER)
                    ZalmetroTimer.Watch(this, timeoutCheckAlive, (int)CommStates.CheckAlive);
                else
                    requestingVersionNumber(CommStates.CheckAlive);
            }
            else
                ZalmetroTimer.StopWatching(this);
        }

        /// <summary>
        /// The 11000 ms limit spans more than two 5 s rounds. Example: with the last telegram 12 s
        /// ago the status becomes communication_error, unless a firmware update is awaited, and an
        /// RS232 counter at 2 rises to 3 and raises the RS232 error. The event repeats every later
        /// silent round because the counter keeps growing. Otherwise a pending communication error
        /// is cleared. The loop always re-arms through DoCheckAlive.
        /// </summary>
        private void watchdogCheckAlive_Elapsed()
        {
            TimeSpan ts = DateTime.Now - _communicationHappened;
            ZalmetroLog.WriteLine(Serialnumber + " watchdogCheckAlive_Elapsed() - _communicationHappened=" + _communicationHappened + " nrNotAlive=" + nrNotAlive + " ts.TotalMilliseconds=" + ts.TotalMilliseconds);
            if (ts.TotalMilliseconds > 11000)
            {
                if (Status != Stati.waiting_for_firmware_update)
                    Status = Stati.communication_error;
                if (_isRs232Device)
                {
                    ZalmetroLog.WriteLine(Serialnumber + " No communication with RS232-device. nrNotAlive=" + nrNotAlive);
                    nrNotAlive++;
                    if (nrNotAlive > 2)
                        LibManager.EldaTorInstance.fireRs232CommunicationError(this);
                }
            }
            else
            {
                CheckCommunicationError();
            }

            DoCheckAlive();
        }

        /// <summary>
        /// Does nothing unless the status is communication_error. For an RS232 device that had
        /// passed the silence threshold, the RS232 error event is raised once more on recovery
        /// before the counter resets.
        /// </summary>
        internal void CheckCommunicationError()
        {
            ZalmetroLog.WriteLine("CheckCommunicationError: Status=" + Status + " _isRs232Device=" + _isRs232Device + " nrNotAlive=" + nrNotAlive);
            if (Status == Stati.communication_error)
            {
                // Normal before the event, so the window that reads the status closes its dialog.
                Status = Stati.normal;
                if (_isRs232Device)
                {
                    if (nrNotAlive > 2)
                        LibManager.EldaTorInstance.fireRs232CommunicationError(this);
                    nrNotAlive = 0;
                }
            }
        }

        internal void ResetCheckAliveCounter()
        {
            nrNotAlive = 0;
        }

        /// <summary>
        /// Every device type gets Progress 0 and cabletesting, but only OMB_2 and OMB_3 start
        /// polling. The ID-code request is sent in CableTest state so that its timeout reaches
        /// watchdogCableTest_Elapsed. Any exception is swallowed.
        /// </summary>
        public void cableTest()
        {
            try
            {
                ZalmetroLog.WriteLine("cableTest() - " + Serialnumber);
                Progress = 0;
                Status = Stati.cabletesting;
                if (Devicetype == DeviceType.OMB_2 || Devicetype == DeviceType.OMB_3)
                {
                    IDCodeAvailableEvent += new IDCodeAvailable(onIDCodeAvailableEventForCabletesting);
                    requestIDCode(CommStates.CableTest);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A timeout ends the test: the status becomes communication_error, the handler is
        /// unsubscribed and the listeners get a Timeout result.
        /// </summary>
        private void watchdogCableTest_Elapsed()
        {
            ZalmetroLog.WriteLine(Serialnumber + " watchdogCableTest_Elapsed");
            Progress = 0;
            Status = Device.Stati.communication_error;
            IDCodeAvailableEvent -= new IDCodeAvailable(onIDCodeAvailableEventForCabletesting);
            if (CableTestFinishedEvent != null)
                CableTestFinishedEvent(this, new EldaTorActionEventArgs(EldaTorActionResult.Timeout));
        }

        /// <summary>
        /// Param "result" in the CableTestFinishedEvent is set to EldaTorActionResult.Timeout, if there should be a timeout.
        /// </summary>
        public event EldaTorActionEventHandler CableTestFinishedEvent;

        /// <summary>
        /// Each ID-code reply stops the watch. Below 100, Progress grows by 5 and the ID code is
        /// requested again. Twenty replies take Progress from 0 to 100, and the twenty-first ends
        /// the test with null event arguments.
        /// </summary>
        public void onIDCodeAvailableEventForCabletesting(object sender, EventArgs e)
        {
            ZalmetroLog.WriteLine(Serialnumber + " onIDCodeAvailableEventForCabletesting()");
            ZalmetroTimer.StopWatching((AlroVo.IZalmetroTimerUser)this);
            if (Progress >= 100)
            {
                IDCodeAvailableEvent -= new IDCodeAvailable(onIDCodeAvailableEventForCabletesting);
                _communicationState = CommStates.NoComm;
                try
                {
                    Status = Stati.normal;
                    ZalmetroLog.WriteLine(Serialnumber + " cable-test finished");
                    if (CableTestFinishedEvent != null)
                        CableTestFinishedEvent(this, null);
                }
                catch
                {
                }
            }
            else
            {
                Progress += 5;
                // This watch has no callback argument. requestIDCode right after it stops it and
                // arms a CableTest watch.
                ZalmetroTimer.Watch(this, LibManager.EldaTorInstance.DefaultTimeout);
                requestIDCode(CommStates.CableTest);
            }
        }

        public void requestIDCode()
        {
            requestIDCode(CommStates.RequestIdCode);
        }
        /// <summary>
        /// requestIDCode, requestOmbType and checkSpecialRouter all send 0x84; only the state
        /// differs. The state picks the parser: handleLicenseUpdating for ID code and cable test,
        /// handleOmbTypeUpdating for OMB type, handleSpecialRouterCheck for router type.
        /// </summary>
        private void requestIDCode(CommStates commState)
        {
            SendRouterInstruction(0x84, commState);
        }
        private void requestOmbType()
        {
            SendRouterInstruction(0x84, CommStates.RequestOMBType);
        }
        private void requestOmb2Type()
        { 
            SendRouterInstruction(0x8E, CommStates.RequestOMB2Type); 
        }

        public void requestingVersionNumber()
        {
            requestingVersionNumber(CommStates.RequestVersionNumber);
        }
        private void requestingVersionNumber(CommStates commState)
        {
            SendRouterInstruction(0x82, commState);
        }
        public void checkSpecialRouter()
        {
            SendRouterInstruction(0x84, CommStates.RequestSpecialRouterType);
        }

        private void requestRFChannelNumber()
        {
            SendRouterInstruction(0x83, CommStates.RequestRFChannel);
        }
        
        private void stopRequests()
        {
        }

        /// <summary>
        /// The state is set before the timer is armed because CurrentCommState supplies the
        /// callback argument. Stopping before watching leaves only the latest request watched. With
        /// no device, nothing is sent and the state stays unchanged.
        /// </summary>
        private void SendRouterInstruction(byte dataByte, CommStates commState)
        {
            ZalmetroLog.WriteLine("Device=" + (_omanDRVdevice == null ? "null" : _omanDRVdevice.SerialNumber.ToString()) + " dataByte=" + dataByte.ToString("x") + " commState=" + commState);
            if (_omanDRVdevice != null)
            {
                var telegram = new byte[] { dataByte };
                _communicationState = commState;
                ZalmetroTimer.StopWatching(this);
                ZalmetroTimer.Watch(this, timeoutCheckAlive, CurrentCommState);
                var command = ((IClassicDevice)_omanDRVdevice).Commands.SendSequence(telegram);
                _omanDRVdevice.Transmit();
            }
        }

        /// <summary>
        /// The device will reboot after this command.
        /// </summary>
        internal void Reboot()
        {
            if (_omanDRVdevice != null)
            {
                var telegram = new byte[1] { 0x00 };
                ((IClassicDevice)_omanDRVdevice).Commands.SendSequence(telegram);
                _omanDRVdevice.Transmit();
            }
        }

        /// <summary>
        /// Version is built from byte 1 and the two-digit byte 0, so [0]=5, [1]=7 gives "7.05", and
        /// it is assigned before the check. If the word at offset 0 equals this device's serial
        /// number, the telegram is taken as a network-inspection reply and false stops the chain
        /// from advancing.
        /// </summary>
        private bool handleVersionNumberUpdating(IDevice dev, ITelegramType0 typ0)
        {
            ZalmetroTimer.StopWatching(this);
            int deviceSerialNumber = new OmanUtilities().GetWord(typ0.TelegramData, 0);
            Version = Convert.ToString(typ0.TelegramData[1]) + "." + String.Format("{0:00}", typ0.TelegramData[0]);
            ZalmetroLog.WriteLine("handleVersionNumberUpdating version=" + Version + " nr=" +  deviceSerialNumber + " Serialnumber=" + Serialnumber);
            if (deviceSerialNumber == Serialnumber)
            {
                ZalmetroLog.WriteLine(Serialnumber + " A NetworkInspection seems to have come in between");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Bytes 2 and 3 form a big-endian code, so 0x56, 0xAC gives 0x56AC and Router2LightMode.
        /// An 'X' in byte 2 marks the device unusable and returns false, so the caller does not set
        /// normal. Replies of up to three bytes, or with unlisted codes, leave Normal.
        /// RouterTypeDetermined is raised in every case.
        /// </summary>
        private bool handleSpecialRouterCheck(IDevice dev, ITelegramType0 typ0)
        {
            ZalmetroTimer.StopWatching(this);
            ZalmetroLog.WriteLine(Serialnumber + " handleSpecialRouterCheck");
            bool remove = true;
            RouterType = RouterTypes.Normal;
            int specialRouterType = 0;
            byte[] b = typ0.TelegramData;
            ZalmetroLog.WriteLine(Serialnumber + " " + typ0.ToString() + " " + typ0.TelegramData.ToString());
            if (b.Length > 3)
            {
                specialRouterType = (b[2] << 8) + b[3];
                ZalmetroLog.WriteLine(Serialnumber + " specialRouterType=" + specialRouterType.ToString("x4") + " " + specialRouterType);
                if (b[2] == ((int)'X'))
                {
                    Status = Stati.unusable;
                    remove = false;
                }
                else
                {
                    switch (specialRouterType)
                    {
                        case 0x55ab:
                            RouterType = RouterTypes.ColumbusSingleMode;
                            break;
                        case 0x55ac:
                            RouterType = RouterTypes.ColumbusRoutingMode;
                            break;
                        case 0x55ad:
                        case 0x55AE:
                        case 0x55AF:
                            RouterType = RouterTypes.ColumbusUnknownMode;
                            break;
                        case 0x56ab:
                            RouterType = RouterTypes.Router2SingleMode;
                            break;
                        case 0x56ac:
                            RouterType = RouterTypes.Router2LightMode;
                            break;
                        case 0x56ad:
                            RouterType = RouterTypes.Router2UndetectedMode;
                            break;
                        case 0x56ae:
                            RouterType = RouterTypes.Router2FullMode;
                            break;
                        case 0x56af:
                            RouterType = RouterTypes.Router2UnknownMode;
                            break;
                        case 0x57ab:
                            RouterType = RouterTypes.RouterP1230SingleMode;
                            break;
                        case 0x57ac:
                            RouterType = RouterTypes.RouterP1230LightMode;
                            break;
                        case 0x57ad:
                            RouterType = RouterTypes.RouterP1230UndetectedMode;
                            break;
                        case 0x57ae:
                            RouterType = RouterTypes.RouterP1230FullMode;
                            break;
                        case 0x57af:
                            RouterType = RouterTypes.RouterP1230UnknownMode;
                            break;
                        case 0x59ae:
                            RouterType = RouterTypes.Router2N3000;
                            break;
                    }
                    // The flag passed to the driver is true only in routing mode. An
                    // InvalidOperationException is logged and the previous _columbusType is kept.
                    if (IsColumbus)
                    {
                        try
                        {
                            _columbusType = _columbusDriver.GetColumbusType(_routerType == RouterTypes.ColumbusRoutingMode);
                        }
                        catch (InvalidOperationException ex)
                        {
                            ZalmetroLog.WriteLine(Serialnumber + " " + ex.Message);
                        }
                    }
                    if (IsRouter2 || IsRouterP1230)
                    {
                        if (b.Length > 4)
                            _hardwareFunction = b[4];
                        if (b.Length > 5)
                            _hardwareVersion = b[5];
                        ZalmetroLog.WriteLine(Serialnumber + " Hardware-Function and -Version of Router: " + _hardwareFunction + " - " + _hardwareVersion);
                    }
                }
            }

            ZalmetroLog.WriteLine(Serialnumber + " RouterType=" + RouterType);
            if (RouterTypeDetermined != null) RouterTypeDetermined(this, new DeviceEventArgs(this));
            return remove;
        }

        /// <summary>
        /// A 2-byte reply that repeats the current Version string is taken as a stray version
        /// telegram. Up to 2 bytes means OMB1. Otherwise bytes 2 and 3 must be 0x55, 0xAA (OMB2) or
        /// 'T', 0xAA (OMB3). On a false return the watchdog keeps running, and its expiry sets a
        /// communication error.
        /// </summary>
        private bool handleOmbTypeUpdating(IDevice dev, ITelegramType0 typ0)
        {
            if (typ0.Data.RawDataLength == 2)
            {
                string anotherVersion = Convert.ToString(typ0.TelegramData[1]) + "." + String.Format("{0:00}", typ0.TelegramData[0]);
                if (anotherVersion == Version)
                {
                    ZalmetroLog.WriteLine(Serialnumber + " Seems a version-telegram got in between");
                    return false;
                }
            }

            if (typ0.Data.RawDataLength <= 2)
                _ombType = OMBTypes.OMB1;
            else
            {
                if (typ0.Data.RawData[2] == 0x55 && typ0.Data.RawData[3] == 0xAA)
                {
                    _ombType = OMBTypes.OMB2;
                    // Example: firmware 5.85 gives 5*1000+85 = 5085, which reaches the 0x8E
                    // threshold.
                    int deviceVersion = typ0.TelegramData[1] * 1000 + typ0.TelegramData[0];
                    _deviceUnderstandsCommand0x8e = (deviceVersion >= lowestVersionToUnderstandCommand0x8e);
                }
                else if (typ0.Data.RawData[2] == 'T' && typ0.Data.RawData[3] == 0xAA)
                    _ombType = OMBTypes.OMB3;
                else
                {
                    ZalmetroLog.WriteLine("Unknown OMB type: rawdata: " + typ0.Data.RawData);
                    return false;
                }
            }
            ZalmetroTimer.StopWatching(this);
            // OMB1 maps to OMB, OMB2 to OMB_2 and OMB3 to OMB_3.
            DeviceType deviceType = _ombType == OMBTypes.OMB1 ? DeviceType.OMB : (_ombType == OMBTypes.OMB2 ? DeviceType.OMB_2 : DeviceType.OMB_3);
            _devicetype = deviceType;
            ZalmetroLog.WriteLine(Serialnumber + " OMB_TYPE:" + _ombType);
            LibManager.EldaTorInstance.fireDeviceUpdatedEvent(this);
            return true;
        }

        /// <summary>
        /// A zero in byte 2 sets the TD145Slash5 flag. A shorter reply leaves it false. The method
        /// always returns true.
        /// </summary>
        private bool handleOmb2TypeUpdating(IDevice dev, ITelegramType0 typ0)
        {
            ZalmetroTimer.StopWatching(this);            
            _isTD145Slash5 = false;
            if (typ0.TelegramData.Length > 2)
            {
                _isTD145Slash5 = typ0.TelegramData[2] == 0;
                ZalmetroLog.WriteLine("Answer to OMB2-Type request: _isTD145Slash5=" + (_isTD145Slash5 ? "new" : " old"));
            }
            else
                ZalmetroLog.WriteLine("Answer to OMB2-type request has only " + typ0.TelegramData.Length + " bytes");

            return true;
        }

        /// <summary>
        /// The TD145Slash5 mode applies only when the flag is set and Omb2Update reports that the
        /// local firmware file is not for TD145Slash5.
        /// </summary>
        public override UpdateModes UpdateMode
        {
            get
            {
                return _isTD145Slash5 && !Omb2Update.getIfForTD145Slash5(GetAbsoulteFirmwarePathname(false)) ? UpdateModes.Update_TD145Slash5 : UpdateModes.Update_Normal; 
            }
        }

        /// <summary>
        /// Needs a router instruction with exactly 23 data bytes. Bytes 4 to 15 give the internal
        /// id. Byte 19 times DEMOFACTOR, truncated, gives the demo time, so 10 becomes 9. Bit 0 of
        /// byte 22 gives demo mode. Byte 20 sets the child limit only when bit 0x20 is set: 0x2A
        /// gives 10 and raises MaxNumberOfChildDevicesChanged, while 0x0A changes nothing.
        /// </summary>
        private bool handleLicenseUpdating(IDevice dev, ITelegramType0 typ0)
        {
            ZalmetroTimer.StopWatching(this);
            ZalmetroLog.WriteLine(Serialnumber + " instruction=" + typ0.Instruction + " typ0.Data.RawData.Length=" + typ0.Data.RawData.Length + " _communicationState=" + _communicationState);
            if (
                typ0.Instruction == Type0_Instruction.XMT_ROUTER_INSTR &&
                typ0.Data.RawData.Length == 23)
            {
                if (typ0.Data.RawData.Length > 19)
                {
                    _demoTime = (int)(typ0.Data.RawData[19] * DEMOFACTOR);
                }

                if (typ0.Data.RawData.Length > 20)
                {
                    byte byte20 = typ0.Data.RawData[20];
                    _demoMode = (typ0.Data.RawData[22] & 1) > 0;

                    if ((byte20 & 0x20) > 0)
                    {
                        _maxNumberOfChildDevices = (byte20 & 0x1F);

                        if (MaxNumberOfChildDevicesChanged != null)
                            MaxNumberOfChildDevicesChanged(this, new MaxNumberOfChildDevicesChangedEventArgs(_maxNumberOfChildDevices));
                    }
                }

                if (typ0.Data.RawData.Length > 16)
                {
                    _internalId = new byte[12];
                    for (int i = 4; i < 16; i++)
                    {
                        _internalId[i-4] = typ0.Data.RawData[i];
                    }
                }
                
                if (IDCodeAvailableEvent != null)
                {
                    IDCodeAvailableEvent(this, null);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Carries the new child-device limit taken from the lower five bits of byte 20, so the
        /// value is 0 to 31.
        /// </summary>
        public class MaxNumberOfChildDevicesChangedEventArgs : EventArgs
        {
            private int maxNumber = 0;

            public MaxNumberOfChildDevicesChangedEventArgs(int maxNumber)
            {
                this.maxNumber = maxNumber;
            }
            public int MaxNumber
            {
                get { return maxNumber; }
            }
        }

        /// <summary>
        /// Factor applied to byte 19 of the licence reply to give DemoTime.
        /// </summary>
        public static float DEMOFACTOR = 0.94f;

        /// <summary>
        /// If the status change throws, the next action does not run and the chain stops there.
        /// </summary>
        private void updateAndSwitchToNextState(Stati newState, Action<Object> newAction)
        {
            try
            {
                if (newState == Stati.columbus_check)
                    _status = newState; // Don't send event
                else
                    Status = newState;
            }
            catch (Exception e)
            {
                ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + e.ToString());
                return;
            }
            newAction(null);
        }

        private void actionUpdateRFChannelNumber(Object o)
        {
            requestRFChannelNumber();
        }
        private void actionUpdateVersionNumber(Object o)
        {
            requestingVersionNumber();
        }
        private void actionCheckSpecialRouter(Object o)
        {
            checkSpecialRouter();
        }
        private void actionUpdateOmbType(Object o)
        {
            requestOmbType();
        }
        private void actionUpdateOmb2Type(Object o)
        {
            requestOmb2Type();
        }
        private void actionSetNormalState(Object o)
        {
            stopRequests();
        }

        /// <summary>
        /// Only Type0 telegrams are handled. The timestamp is taken before keyboard, login, ACK and
        /// NAK telegrams are filtered out, so they still count as signs of life. The rest are
        /// dispatched by the awaited reply.
        /// </summary>
        private void onReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
        {
            ZalmetroLog.WriteLine("DeviceRouter " + Serialnumber + " onReceivedTelegram!!!!!!!:" + e.Telegram + " _communicationHappened=" + _communicationHappened);
            if (e.Telegram is ITelegramType0)
            {
                IDevice device = (IDevice)sender;
                ITelegramType0 typ0 = (ITelegramType0)e.Telegram;
                _communicationHappened = DateTime.Now;

                if (typ0.Instruction == Type0_Instruction.KEYB_INSTR)
                {
                    return;
                }

                if (typ0.Instruction == Type0_Instruction.HOST_LOGIN_INSTR)
                {
                    return;
                }

                if (typ0.Instruction == Type0_Instruction.ACK_INSTR ||
                    typ0.Instruction == Type0_Instruction.NAK_INSTR)
                {
                    return;
                }

                ZalmetroLog.WriteLine("ROUTER_DEVICE_STATE. s/n:" + Serialnumber + " status: " + Status + " _communicationState=" + _communicationState);

                switch (_communicationState)
                {
                    case CommStates.NoComm:
                        // Only OMB, OMB_SLAVE and OMT with an unknown version start the chain
                        // here. Routers and other types do not.
                        if (Devicetype == DeviceType.OMB || Devicetype == DeviceType.OMB_SLAVE ||
                            Devicetype == DeviceType.OMT)
                        {
                            if (Version == unknownVersion)
                            {
                                ZalmetroLog.WriteLine(Serialnumber + " NoComm: request OMB or OMT: Request Version");
                                updateAndSwitchToNextState(Stati.versionnumber_updating,
                                    actionUpdateVersionNumber);
                            }
                        }
                        break;
                    case CommStates.RequestVersionNumber:
                        ZalmetroLog.WriteLine(Serialnumber + "Version received: typ0.TelegramData.Length=" + typ0.TelegramData.Length + " " + typ0.ToString());
                        // Only a 2-byte reply is accepted as a version. OMB, OMB_2 and OMB_SLAVE
                        // go on to the OMB type. Routers, OMT and OMB_3 go to the special-router
                        // check under columbus_check, which is set without a state event.
                        if (typ0.TelegramData.Length == 2)
                        {
                            if (handleVersionNumberUpdating(device, typ0))
                            {
                                if (Devicetype == DeviceType.OMB || Devicetype == DeviceType.OMB_2 || Devicetype == DeviceType.OMB_SLAVE)
                                {
                                    ZalmetroLog.WriteLine(Serialnumber + " Version received: request OMB or OMT: Request OMB-type");
                                    updateAndSwitchToNextState(Stati.ombtype_updating,
                                        actionUpdateOmbType);
                                }
                                else
                                {
                                    ZalmetroLog.WriteLine(Serialnumber + " Versionreceived: request Router: Request Router-type");
                                    updateAndSwitchToNextState(Stati.columbus_check,
                                                                actionCheckSpecialRouter);
                                }
                            }
                            else
                                ZalmetroLog.WriteLine(Serialnumber + " Could not evaluate version");
                        }
                        else
                            ZalmetroLog.WriteLine(Serialnumber + " Received invalid version-number");
                        break;
                    case CommStates.RequestSpecialRouterType:
                        ZalmetroLog.WriteLine(Serialnumber + " Received special router-type " + typ0.ToString());
                        // When the reply is not the 'X' marker, the device goes to normal, NoComm
                        // and check-alive. Network inspection is released either way.
                        if (handleSpecialRouterCheck(device, typ0))
                        {
                            ZalmetroLog.WriteLine(Serialnumber + " Received special router-type: set normal");
                            updateAndSwitchToNextState(Device.Stati.normal, actionSetNormalState);
                            _communicationState = CommStates.NoComm;
                            CanCheckAlive = true;
                        }
                        LibManager.EldaTorInstance.CheckNetworkInspection(false);      

                        break;
                    case CommStates.RequestRFChannel:
                        ZalmetroLog.WriteLine(Serialnumber + " RF-channel received: " + typ0.ToString());
                        // The watchdog is stopped before parsing, so a rejected reply arms
                        // nothing.
                        ZalmetroTimer.StopWatching(this);
                        if (processChannelUpdating(device, typ0))
                        {
                            // OMB2 firmware from 5.85 continues with the 0x8E request; everything
                            // else finishes here.
                            if (!_deviceUnderstandsCommand0x8e)
                            {
                                ZalmetroLog.WriteLine(Serialnumber + " set normal state");
                                updateAndSwitchToNextState(Device.Stati.normal, actionSetNormalState);
                                _communicationState = CommStates.NoComm;
                                _preventCheckAlive = false;
                                // Clearing the field directly makes the next assignment count as a
                                // change, so the loop restarts even if it was already enabled.
                                _canCheckAlive = false;
                                CanCheckAlive = true;
                            }
                            else
                            {
                                ZalmetroLog.WriteLine(Serialnumber + " OMB-type received: OMB2: request RF-channel number");
                                updateAndSwitchToNextState(Device.Stati.omb2type_updating, actionUpdateOmb2Type);
                            }
                        }
                        break;
                    case CommStates.RequestOMBType:
                        ZalmetroLog.WriteLine(Serialnumber + " OMB-type received " + typ0.ToString());
                        // Only OMB and OMB_SLAVE are parsed here; a false result leaves the chain
                        // waiting on the running watchdog.
                        if (Devicetype == DeviceType.OMB ||
                                 Devicetype == DeviceType.OMB_SLAVE)
                        {
                            if (handleOmbTypeUpdating(device, typ0))
                            {
                                ZalmetroLog.WriteLine(Serialnumber + " OMB-type received: OMB1: request RF-channel number");
                                updateAndSwitchToNextState(Device.Stati.rfchannelnumber_updating, actionUpdateRFChannelNumber);
                            }
                        }
                        break;
                    case CommStates.RequestOMB2Type:
                        ZalmetroLog.WriteLine(Serialnumber + " OMB2-type received " + typ0.ToString());
                        // handleOmb2TypeUpdating always returns true, so this branch always ends
                        // in normal with check-alive enabled.
                        if (handleOmb2TypeUpdating(device, typ0))
                        {
                            ZalmetroLog.WriteLine(Serialnumber + " set normal state");
                            updateAndSwitchToNextState(Device.Stati.normal, actionSetNormalState);
                            CanCheckAlive = true;
                        }
                        LibManager.EldaTorInstance.CheckNetworkInspection(false);      
                        break;
                    // The state stays CableTest. The reply is parsed like a licence reply, which
                    // raises IDCodeAvailableEvent for the cable-test loop.
                    case CommStates.CableTest:
                        ZalmetroLog.WriteLine(Serialnumber + " Cabletest-response");
                        if (Status == Stati.communication_error)
                            Status = Stati.normal;
                        handleLicenseUpdating(device, typ0);
                        break;
                    // Nothing more is needed; the timestamp taken above is what keeps the device
                    // alive.
                    case CommStates.CheckAlive:
                        ZalmetroLog.WriteLine(Serialnumber + " response to check alive received");
                        break;
                    // Only RequestIdCode reaches this branch, because every other state has a
                    // case. handleLicenseUpdating stops the watchdog.
                    default:
                        ZalmetroLog.WriteLine(Serialnumber + " default. must be requestIdCode");
                        handleLicenseUpdating(device, typ0);
                        _communicationState = CommStates.NoComm;
                        break;
                }
            }
        }
        /// <summary>
        /// The second byte is 1 when switching off and 0 when switching on. The telegram goes out
        /// only through an IClassicDevice, and no watchdog is armed.
        /// </summary>
        public void setDemoMode(Boolean onOff)
        {
            byte[] telegram;
            if (!onOff)
            {
                telegram = new byte[] { 
                    0x0F, 
                    1,
                    0};
            }
            else
            {
                telegram = new byte[] { 
                    0x0F,
                    0,
                    0};
            }
            if (_omanDRVdevice is IClassicDevice)
            {
                ((IClassicDevice)_omanDRVdevice).Commands.SendSequence(telegram);
                _omanDRVdevice.Transmit();
            }
            else
            {
                ZalmetroLog.WriteLine(Serialnumber + " setLED(): _omanDRVDevice is not an IClassicDevice");
            }
        }
        /// <summary>
        /// Sends 0x11, the LED number and 0 without arming a watchdog.
        /// </summary>
        public void setLED(byte ledNumber)
        {
            byte[] telegram = new byte[] {
                0x11,
                ledNumber,
                0};
            if (_omanDRVdevice is IClassicDevice)
            {
                ((IClassicDevice)_omanDRVdevice).Commands.SendSequence(telegram);
                _omanDRVdevice.Transmit();
            }
            else
            {
                ZalmetroLog.WriteLine(Serialnumber + " setLED(): _omanDRVDevice is not an IClassicDevice");
            }
        }

        /// <summary>
        /// For an OMT, the low 12 bits of the serial number plus 5000 are appended, so serial
        /// 0x1234 gives 0x234 = 564 and shows "(5564)".
        /// </summary>
        public override string SerialnumberAsText
        {
            get
            {
                if (Devicetype == DeviceType.OMT)
                {
                    string sn = base.SerialnumberAsText;
                    int t = Serialnumber & 0xFFF;
                    int kanal = t + 5000;
                    return sn + " (" + kanal + ")";
                }
                else
                    return base.SerialnumberAsText;
            }
        }

        /// <summary>
        /// Skipped after a finished firmware upgrade or when there is no RS232 device. Otherwise
        /// the status becomes communication_error and a 10 s watch with callback 200 raises the
        /// disappearance event in ZalmetroTimerElapsed.
        /// </summary>
        internal void DelayDisappearance()
        {
            if (Status == Stati.fwupgradefinished || EldaTor.Rs232Device == null)
                return;
            ZalmetroLog.WriteLine("Delay disappearance of RS485-device " + ToString());
            Status = Stati.communication_error;
            ZalmetroTimer.Watch(this, 10000, 200);
        }

        /// <summary>
        /// Sends the Columbus driver's log messages to ZalmetroLog.
        /// </summary>
        private class columbusDriverLogger : ILog
        {
            public void Write(string message)
            {
                ZalmetroLog.WriteLine(message);
            }
        }
    }
}
