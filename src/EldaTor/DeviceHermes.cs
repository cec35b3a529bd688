/*
 * Keeps a driver-level handheld device's status current and runs its log, firmware and setup
 * operations. A shared timer calls ZalmetroTimerElapsed: argument 1 means the setup download timed
 * out, and any other value is a keep-alive tick that sends a ping tagged with pingMagic. A
 * matching echo reply resets the unanswered-ping counter, and two pings without an answer turn the
 * status into communication_error. Work that talks to the device (ping, log filter, setup write)
 * is started with BeginInvoke on the driver device. The worker method then calls EndInvoke with
 * the handle stored in a field. Log download picks a zip or plain downloader and falls back to
 * plain when the zip attempt fails. The setup ini file is either downloaded and parsed into a
 * HermesSetup, or written back, after which the device is restarted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlroVo;
using System.Collections;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Diagnostics;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using System.IO;
using System.Threading;

namespace EldaTor
{
    /// <summary>
    /// Also implements IZalmetroTimerUser so the shared timer can call ZalmetroTimerElapsed on this
    /// object.
    /// </summary>
    public class DeviceHermes : DeviceHandheld, AlroVo.IZalmetroTimerUser
    {
        #region LogEnum
        /// <summary>
        /// Ordered by severity from 0 to 4, with unknown as 255. LogDisable casts debug (0) to a
        /// byte and sends it as the minimum level.
        /// </summary>
        public enum LogLevel : byte
        {
            debug = 00,
            info = 01,
            warning = 02,
            error = 03,
            fatal = 04,
            unknown = byte.MaxValue,
        }

        /// <summary>
        /// Each member is a single bit, so members can be OR-ed into a uint source mask. client
        /// uses bit 31, written as 1U so the shift stays unsigned.
        /// </summary>
        public enum LogSources : uint
        {
            router = 1 << 2,
            frontend = 1 << 3,
            uiToolkit = 1 << 4,
            diagnostics = 1 << 5,
            client = 1U << 31,
        }
        #endregion LogEnum

        /// <summary>
        /// Keep-alive period in milliseconds (4000 = 4 s). It is static, so one setting applies to
        /// every instance.
        /// </summary>
        private static int _keepAliveTimerInterval = 4000;

        /// <summary>
        /// First payload byte of keep-alive pings. ds_EchoReceived ignores replies that do not
        /// start with it, such as the reply to the empty ping sent while setting the log filter.
        /// </summary>
        private const byte pingMagic = 0xBB;

        private EldaTorActionEventHandler _logFilesReadFinishedEvent;
        private EldaTorActionEventHandler _hermesSetupReadFinishedEvent;
        public Dictionary<LogSources, bool> _logSources = new Dictionary<LogSources, bool>();

        private LogLevel _currentLogLevel;
        private uint _currentLogSourceMask;

        private ILogDownloader _logDownloader;
        /// <summary>
        /// Directory names handed to LogDownloader only on the uncompressed download path.
        /// </summary>
        private String[] LOG_DIRS = {
			"system",
			"data",
			"res",
			"log"
		};
        /// <summary>
        /// Top-level file names handed to LogDownloader together with LOG_DIRS.
        /// </summary>
        private String[] LOG_FILES_TOP = {
            "om_image",
            "om_merge",
            "om_version"
        };


        /// <summary>
        /// Handle of the keep-alive ping invocation; the ping worker passes it to EndInvoke.
        /// </summary>
        private IAsyncResult result = null;

        /// <summary>
        /// Handle of the log filter invocation; EventThreadSetLogFilter passes it to EndInvoke.
        /// </summary>
        private IAsyncResult _logFilterResult = null;

        /// <summary>
        /// Handle of the setup write invocation; WriteHermesSetupInThread passes it to EndInvoke.
        /// </summary>
        private IAsyncResult _setupWriteResult = null;

        private delegate void TransmitCaller(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice);
        private delegate void TransmitCallerSetLogFilter(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, IList<byte> channels, byte minLogLevel, uint sourceMask, bool raiseEventAfterFinished);

        /// <summary>
        /// Number of pings sent since the last matching pong. Only a pong or PowerOnArrived sets it
        /// back to 0.
        /// </summary>
        private Int32 waitingForPong = 0;

        private bool checkAlive = true;

        public DeviceEventHandler FWUpdateErrorMessageArrived = null;

        private string _fwUpdateErrorMessage = string.Empty;

        /// <summary>
        /// Device-side path used both to download the setup and to write it back.
        /// </summary>
        private string _setupIniFilename = "system/hermes_setup.ini";

        /// <summary>
        /// Null until a setup download succeeds or a caller assigns SolSetup.
        /// WriteHermesSetupInThread serializes whatever it holds.
        /// </summary>
        private HermesSetup _solSetup = null;

        public string LogId { get { return "Hermes " + this.Serialnumber.ToString(); } }


        public DeviceHermes(Device.DeviceType devicetype, Int32 serialnumber, Int32 progress)
            : base(devicetype, serialnumber, progress)
        {
            ZalmetroLog.WriteLine("DeviceHermes(" + devicetype + ", " + serialnumber + ", " + progress + ")");
        }

        /// <summary>
        /// Removes this object from the shared timer so no further ticks are delivered to it.
        /// </summary>
        ~DeviceHermes()
        {
            ZalmetroTimer.StopWatching(this);
        }

        /// <summary>
        /// Argument 1 is only passed by the Watch call in RequestFHermesSetup2. That tick means the
        /// setup download timed out: the timer is stopped and the finish handler gets a Timeout
        /// result, which also re-enables keep-alive.
        /// </summary>
        public void ZalmetroTimerElapsed(int callbackArg)
        {
            ZalmetroLog.WriteLine(Serialnumber + " OnZalmetroTimerElapsed(" + callbackArg + ")");
            if (callbackArg == 1)
            {
                ZalmetroTimer.StopWatching(this);
                fdldr_FileDownloadFinished(this, new EldaTorActionEventArgs(EldaTorActionResult.Timeout));
            }
            else keepAliveTimer_Elapsed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both events forward to private delegate fields, which logDownload_Done and
        /// fdldr_FileDownloadFinished raise.
        /// </summary>
        public event EldaTorActionEventHandler LogFilesReadFinishedEvent
        {
            add { _logFilesReadFinishedEvent += value; }
            remove { _logFilesReadFinishedEvent -= value; }
        }

        public event EldaTorActionEventHandler HermesSetupDownloadFinishedEvent
        {
            add { _hermesSetupReadFinishedEvent += value; }
            remove { _hermesSetupReadFinishedEvent -= value; }
        }

        /// <summary>
        /// Converts seconds to milliseconds, so 10 becomes 10000. The new value applies only to
        /// later Watch calls.
        /// </summary>
        internal static int KeepAliveTimerSeconds 
        {
            set
            {
                AlroVo.ZalmetroLog.WriteLine("Set Sol keep alive timer to " + value + " seconds");
                _keepAliveTimerInterval = value * 1000;
            }
        }

        /// <summary>
        /// Setting true arms the timer with the current interval and setting false stops it.
        /// RequestFHermesSetup2 uses this to pause keep-alive during the setup download.
        /// </summary>
        internal bool CheckAlive
        {
            get { return checkAlive; }
            set
            {
                checkAlive = value;
                AlroVo.ZalmetroLog.WriteLine("Hermes " + Serialnumber + ": CheckAlive set to " + checkAlive);
                if (checkAlive) ZalmetroTimer.Watch(this, _keepAliveTimerInterval);
                else ZalmetroTimer.StopWatching(this);
            }
        }
        #region pong

        /// <summary>
        /// Attached by EventThreadPing. Replies that arrive while the status is rangechecking are
        /// dropped, and the handler stays attached.
        /// </summary>
        internal void ds_EchoReceived(object sender, EchoReplyReceivedEventArgs e)
        {
            ZalmetroLog.WriteLine("EchoReceived from " + Serialnumber);
            if (Status == Device.Stati.rangechecking)
            {
                //ignore
                return;
            }
            // Only the first byte is checked, so an empty reply or one without the magic byte
            // changes nothing.
            if (e.Data.Count > 0 && e.Data[0] == pingMagic)
            {
                ZalmetroLog.WriteLine("Hermes " + Serialnumber + " got <pong>");
                Status = Device.Stati.normal;
                // Re-arms the keep-alive timer through the CheckAlive setter.
                CheckAlive = true;
                GALVONIA.ZalmetroDRV.Hermes.Diagnostics.DiagnosticsService ds = (GALVONIA.ZalmetroDRV.Hermes.Diagnostics.DiagnosticsService)sender;
                // Detaches after the pong; the next EventThreadPing attaches the handler again.
                ds.EchoReplyReceived -= new EventHandler<EchoReplyReceivedEventArgs>(ds_EchoReceived);
                this.waitingForPong = 0;
            }
        }

        /// <summary>
        /// Trace: the counter is 0, so a ping is sent and the counter becomes 1. With no reply, 1
        /// is not above 1, so a second ping is sent and the counter becomes 2. At 2 the device is
        /// reported lost and no ping is sent.
        /// </summary>
        private void keepAliveTimer_Elapsed(object sender, System.EventArgs e)
        {
            ZalmetroLog.WriteLine("Timer elapsed for " + Serialnumber + " waitingForPong = " + this.waitingForPong + " checkAlive = " + CheckAlive + " Status=" + Status);
            if (!CheckAlive) return;

            if (this.waitingForPong > 1)
            {
                ZalmetroLog.WriteLine("LOST DEVICE: " + Serialnumber);
                Status = Device.Stati.communication_error;
            }
            else
            {
                // Recovery path: a pong reset the counter while the status was still
                // communication_error, so the status goes back to normal before the next ping.
                if ((this.waitingForPong == 0) && Status == Device.Stati.communication_error)
                {
                    Status = Device.Stati.normal;
                }
                this.waitingForPong++;

                // Runs EventThreadPing through the driver device's invocation. The handle is kept
                // in result because the worker needs it for EndInvoke.
                result = ((IHermesDevice)_idevice).BeginInvoke(new TransmitCaller(EventThreadPing), _idevice);
            }
        }

        private void EventThreadPing(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice)
        {
            ZalmetroLog.WriteLine(Serialnumber + " EventThreadPing  checkAlive=" + checkAlive);
            GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice devHermes = (GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice)IDevice;
            GALVONIA.ZalmetroDRV.Hermes.Diagnostics.IDiagnostics ds = devHermes.Diagnostics;
            ZalmetroLog.WriteLine(Serialnumber + " threadsafe waitingForPong=" + waitingForPong + " ds=" + (ds == null ? "null" : "exists"));
            if (ds != null && checkAlive)
            {
                ZalmetroLog.WriteLine("ping: " + Serialnumber);
                // Removing before adding keeps the handler attached only once, even when several
                // pings go unanswered.
                ds.EchoReplyReceived -= new EventHandler<EchoReplyReceivedEventArgs>(ds_EchoReceived);
                ds.EchoReplyReceived += new EventHandler<EchoReplyReceivedEventArgs>(ds_EchoReceived);
                ds.Ping(new byte[] { pingMagic });
                iDevice.Transmit();
                ZalmetroLog.WriteLine(Serialnumber + " keep alive watch: " + _keepAliveTimerInterval);
                // The timer is re-armed here only when a ping was actually sent.
                ZalmetroTimer.Watch(this, _keepAliveTimerInterval);
            }
            else if (ds != null)
            {
                ds.EchoReplyReceived -= new EventHandler<EchoReplyReceivedEventArgs>(ds_EchoReceived);
            }

            ((IHermesDevice)iDevice).EndInvoke(result);
        }

        #endregion
        /// <summary>
        /// Resets keep-alive state on power-on: the timer is armed, the counter is cleared and the
        /// status is set to normal. If the firmware upgrade failed, the error message is requested
        /// asynchronously and arrives in GotFWUpdateErrorMessage.
        /// </summary>
        internal void PowerOnArrived()
        {
            ZalmetroLog.WriteLine("PowerOnArrived for " + Serialnumber + " ConnectionType=" + ConnectionType);

            ZalmetroTimer.Watch(this, _keepAliveTimerInterval);
            CheckAlive = true;
            waitingForPong = 0;
            Status = Device.Stati.normal;
            ZalmetroLog.WriteLine("FirmwareUpgradeFailed=" + FirmwareUpgradeFailed);
            if (FirmwareUpgradeFailed)
            {
                ZalmetroLog.WriteLine("Dont request the file before new kernel with new om_update which creates the file");
                ((GALVONIA.ZalmetroDRV.Hermes.FileIO.FileIOService)((SolDevice)this._idevice).FileIO).GetFWUpdateErrorMessage(new MessageCallback(this.GotFWUpdateErrorMessage), null);

            }
        }

        /// <summary>
        /// Stores the message first, so listeners of FWUpdateErrorMessageArrived can read it
        /// through FWUpdateErrorMessage.
        /// </summary>
        private void GotFWUpdateErrorMessage(string message, object callbackArg)
        {
            ZalmetroLog.WriteLine("messge=<" + message + ">");
            _fwUpdateErrorMessage = message;
            if (FWUpdateErrorMessageArrived != null) FWUpdateErrorMessageArrived(this, new DeviceEventArgs(this));
        }

        /// <summary>
        /// Read from the driver device on every access, not cached.
        /// </summary>
        public bool FirmwareUpgradeFailed
        {
            get
            {
                ZalmetroLog.WriteLine("((SolDevice)_idevice).FirmwareUpgradeFailed=" + ((SolDevice)_idevice).FirmwareUpgradeFailed);
                return ((SolDevice)_idevice).FirmwareUpgradeFailed;
            }
        }

        public string FWUpdateErrorMessage
        {
            get { return _fwUpdateErrorMessage; }
        }

        /// <summary>
        /// Setting the version also recomputes _updateMode. In emulation, an available version
        /// newer than the device's gives Allowed, otherwise OnlyForced. The TFT check runs last, so
        /// it overrides either result with NoUpdate.
        /// </summary>
        public override string Version
        {
            get
            {
                return base.Version;
            }
            set
            {
                base.Version = value;
                if (IsEmulation)
                {
                    _updateMode = HermesFWVersion.CompareFWVersions(this.AvailableVersion, Version) > 0 ? Device.UpdateModes.Allowed : Device.UpdateModes.OnlyForced;
                }
                else
                {
                    if (!HermesFWVersion.DeviceVersionIsOlder(this)) _updateMode = Device.UpdateModes.OnlyForced;
                    else _updateMode = Device.UpdateModes.Allowed;
                }
                if (IsTFT && !HermesFWVersion.IsTFTVersion) _updateMode = Device.UpdateModes.NoUpdate;
            }
        }

        public LogLevel CurrentLogLevel
        {
            get { return _currentLogLevel; }
            set { _currentLogLevel = value; }
        }

        public uint CurrentLogSourceMask
        {
            get { return _currentLogSourceMask; }
            set { _currentLogSourceMask = value; }
        }

#region logfile

        // hole Sol log

        internal ILogDownloader logDownloader { get { return _logDownloader; } }

        /// <summary>
        /// Clears _logDownloader before anything else so a fallback download can create a new one.
        /// </summary>
        private void logDownload_Done(object sender, EldaTorActionEventArgs e)
        {
            ZalmetroLog.WriteLine("logDownload_Done for " + Serialnumber + " result=" + e.Result);
            _logDownloader = null;
            // A failed zip download restarts as an uncompressed download; no finished event is
            // raised for the failed attempt.
            if (e.Result == EldaTorActionResult.Error && sender is ZipLogDownloader)
            {
                //compressed log download failed: proceed with uncompressed
                logFileDownload(false);
            }
            else
            {
                try
                {
                    // A Timeout result gives timeout_retry and any other result gives normal. If
                    // the Status setter throws, the exception is logged so Progress is still reset
                    // and the event is still raised.
                    Status = (e.Result == EldaTorActionResult.Timeout) ? Device.Stati.timeout_retry : Device.Stati.normal;
                }
                catch (Exception exc)
                {
                    ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + exc.ToString());
                }

                ZalmetroLog.WriteLine("log download finished device " + Serialnumber + " " + (_logFilesReadFinishedEvent == null ? "no event" : " call event"));
                Progress = 0;
                if (_logFilesReadFinishedEvent != null) _logFilesReadFinishedEvent(this, e);
            }
        }
        /// <summary>
        /// Does nothing, and raises no event, unless the device is of type HERMES, its status is
        /// normal and it is connected over IP.
        /// </summary>
        public void logFileDownload(bool compressed)
        {
            if (Devicetype == Device.DeviceType.HERMES)
            {
                if (Status == Device.Stati.normal)
                {
                    if (ConnectionType == GALVONIA.ZalmetroDRV.HermesManager.ConnectionType.IP)
                    {
                        ZalmetroLog.WriteLine("changing status to downloading for device " + this);
                        // Log output is switched off first unless LogLogDownload is set.
                        // LogDisable also requires normal status, which still holds at this point.
                        if (!EldaTor.LogLogDownload) LogDisable();

                        // The folder under the documents location is named
                        // type_serial_yyMMdd-HH_mm_ss from the local time, so each download gets a
                        // new folder down to the second.
                        String targetDir = System.IO.Path.Combine(AlroVo.Support.SystemCenterInMyDocuments, Devicetype + "_" + Serialnumber + "_" + String.Format("{0:yy}{0:MM}{0:dd}-{0:HH}_{0:mm}_{0:ss}", DateTime.Now));

                        // Zip is used only when the caller asks for it and LogCompressionPossible
                        // agrees.
                        if (compressed && ZipLogDownloader.LogCompressionPossible(this))
                            _logDownloader = new ZipLogDownloader(this, targetDir);
                        else
                            _logDownloader = new LogDownloader(this, LOG_DIRS, LOG_FILES_TOP, targetDir, LibManager.EldaTorInstance);
                        // The Done handler is attached before Start so a quick completion is not
                        // missed.
                        logDownloader.Done += new EldaTorActionEventHandler(logDownload_Done);
                        logDownloader.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the echo of the empty ping sent with the log filter. It acts, and then detaches,
        /// only while the status is setting_log_filter.
        /// </summary>
        internal void logFilterSetSuccessfully(object sender,
			GALVONIA.ZalmetroDRV.Hermes.Diagnostics.EchoReplyReceivedEventArgs e)
		{
			if (Status == Device.Stati.setting_log_filter)
			{
				try
				{
					Status = Device.Stati.normal;
					}
				catch (Exception ex)
				{
					AlroVo.ZalmetroLog.log(
						AlroVo.ZalmetroLog.LogType.Statechange, 
						"Could not change state: " + ex.ToString());
				}
				((GALVONIA.ZalmetroDRV.Hermes.Diagnostics.DiagnosticsService)sender)
					.EchoReplyReceived -= new EventHandler<
						GALVONIA.ZalmetroDRV.Hermes.Diagnostics.EchoReplyReceivedEventArgs>(
						logFilterSetSuccessfully);
				}
			}

        /// <summary>
        /// Sets channels 1 and 2 to minimum level debug with source mask 0 and no finished event.
        /// </summary>
        public void LogDisable() { setLogFilter(new byte[] { 1, 2 }, (byte)LogLevel.debug, 0x00000000U, false); }


        #endregion

        #region iothermes?


        /// <summary>
        /// Sends nothing unless the device is of type HERMES and its status is normal.
        /// </summary>
        private void setLogFilter(IList<byte> channels, byte minLogLevel, uint sourceMask, bool raiseEventAfterFinished)
        {
            if (Devicetype == Device.DeviceType.HERMES)
            {
                if (Status == Device.Stati.normal)
                {
                    _logFilterResult = ((IHermesDevice)_idevice).BeginInvoke(new
                        TransmitCallerSetLogFilter(EventThreadSetLogFilter), _idevice, channels, minLogLevel, sourceMask, raiseEventAfterFinished);
                }
            }
        }

        private void EventThreadSetLogFilter(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, IList<byte> channels, byte minLogLevel, uint sourceMask, bool raiseEventAfterFinished)
        {
            GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice devHermes = (GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice)iDevice;
            // Each channel adds 7 bytes: 1, channel, level, then the mask in little-endian order.
            // For example, channel 2, level 3 and mask 0x20 give 1,2,3,0x20,0,0,0, so two channels
            // make 14 bytes.
            List<byte> bytes = new List<byte>();
                foreach (byte channel in channels)
                {
                    bytes.Add(1);
                    bytes.Add(channel);
                    bytes.Add(minLogLevel);
					bytes.Add((byte)sourceMask);
					bytes.Add((byte)(sourceMask >> 8));
					bytes.Add((byte)(sourceMask >> 16));
					bytes.Add((byte)(sourceMask >> 24));
                }

                // The empty ping's echo is what triggers logFilterSetSuccessfully. The handler is
                // attached before Transmit sends the ping.
                devHermes.Diagnostics.Ping(new byte[] { });
                devHermes.Diagnostics.EchoReplyReceived +=
                    new EventHandler<EchoReplyReceivedEventArgs>(logFilterSetSuccessfully);

                GALVONIA.ZalmetroDRV.Utils.ICommand cmd = GALVONIA.ZalmetroDRV.ProtocolLayer.ProtocolFactory.CreateCommand(bytes);

                devHermes.Commands.AddCMDBlock(128, 1, false, cmd);

            iDevice.Transmit();
            ((IHermesDevice)_idevice).EndInvoke(_logFilterResult);
        }
		#endregion

		#region sol setup

		public HermesSetup SolSetup {
			get { return _solSetup; }
			set { _solSetup = value; }
		}

		/// <summary>
		/// Runs the write through the driver device's invocation. _solSetup must be non-null,
		/// because the worker calls WriteToString on it.
		/// </summary>
		public void WriteHermesSetup ()
		{
			_setupWriteResult = ((IHermesDevice)_idevice).BeginInvoke (new
       TransmitCaller (WriteHermesSetupInThread), _idevice);
		}

		private void WriteHermesSetupInThread (IDevice device)
		{
			// Each character keeps only its low byte when converted by charArrayToByteArray.
			byte[] byteData = charArrayToByteArray (_solSetup.WriteToString ().ToCharArray ());
			IFileIO fileIO = ((ISol)IDevice).FileIO;
			IFile file = fileIO.OpenFile (_setupIniFilename, OpenFileMode.WriteErase);
			file.Write (byteData);
			GALVONIA.ZalmetroDRV.Hermes.Maintenance.IMaintenance m = ServiceFactory.CreateMaintenance ((HermesDevice)IDevice);
			// The device is restarted so it reads the new file, and the status becomes booting.
			m.RestartSol ();
			Status = Stati.booting;
			((IHermesDevice)device).EndInvoke (_setupWriteResult);
		}
		/// <summary>
		/// If the status cannot be set, it returns before pausing keep-alive or starting the
		/// download. Otherwise keep-alive is paused, a timeout tick with argument 1 is armed, and
		/// the ini file download starts.
		/// </summary>
		public void RequestFHermesSetup2 ()
		{
			try {
				Status = Stati.requesting_hermessetup;
			} catch (Exception e) {
				ZalmetroLog.log (ZalmetroLog.LogType.Statechange, "Could not change state: " + e.ToString ());
				return;
			}
			CheckAlive = false;
			ZalmetroTimer.Watch (this, LibManager.EldaTorInstance.HermesGetStatusTimeout, 1);
			
			FileDownloader fdldr = new FileDownloader (this, _setupIniFilename);
			fdldr.FileDownloadFinished += fdldr_FileDownloadFinished;
			fdldr.start ();
		}
		
		/// <summary>
		/// Reached both from the downloader and from the timeout tick, and in both cases keep-alive
		/// is switched back on. Only an Okay result replaces _solSetup. The finished event is
		/// raised for every result.
		/// </summary>
		void fdldr_FileDownloadFinished (object sender, EldaTorActionEventArgs e)
		{
			CheckAlive = true;
			if (e.Result == EldaTorActionResult.Okay) {
				updateSetupInfo (((FileDownloader)sender).FileData);
				if (_hermesSetupReadFinishedEvent != null)
					_hermesSetupReadFinishedEvent (this, e);
			} else {
				
				Dictionary<string, string> reason = new Dictionary<string, string> ();
				reason.Add ("reason", e.Result.ToString ());
				if (_hermesSetupReadFinishedEvent != null)
					_hermesSetupReadFinishedEvent (this, e);
				try {
					// A Timeout result gives timeout_retry and any other failure gives normal; the
					// state change is then reported through the library instance.
					Status = (e.Result == EldaTorActionResult.Timeout ? Device.Stati.timeout_retry : Device.Stati.normal);
					LibManager.EldaTorInstance.fireStateChangedEvent (this);
				} catch (Exception ex) {
					ZalmetroLog.log (ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString ());
					return;
				}
			}
		}

		/// <summary>
		/// Decodes the file as ASCII, where bytes above 127 become '?', and builds a new
		/// HermesSetup from the text.
		/// </summary>
		private void updateSetupInfo (List<byte> data)
		{
			System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding ();
			string text = enc.GetString (data.ToArray ());
			_solSetup = new HermesSetup (text);
		}

		/// <summary>
		/// Casting to byte keeps the low 8 bits: 'A' becomes 65, and U+20AC becomes 0xAC. Only
		/// 7-bit text survives a write followed by an ASCII read unchanged.
		/// </summary>
		private byte[] charArrayToByteArray (char[] charArray)
		{
			int i = 0;
			byte[] dest = new byte [charArray.Length];
			foreach (char pointer in charArray) {
				dest[i] = (byte)pointer;
				i++;
			}
			return dest;
		}

		#endregion

		public override string ToString()
		{
			return Devicetype + " S/N:" + Serialnumber;
		}

        /// <summary>
        /// True for a SOL device whose Bluetooth member is non-null.
        /// </summary>
        public bool IsSolPlus
        {
			get { return ((_idevice.DeviceType == GALVONIADeviceType.SOL) && (((ISol)_idevice).Bluetooth != null)); }
        }

        public bool IsTFT
        {
			get { return ((_idevice.DeviceType == GALVONIADeviceType.SOL) && (((ISol)_idevice).DisplayType == SolDisplayType.SolT)); }
		}

		public bool IsMSRAvailable {
			get { return ((ISol)_idevice).IsMSRReaderAvailable; }
		}

		public bool IsNFCAvailable {
			get { return ((ISol)_idevice).IsNFCReaderAvailable; }
		}

		public bool IsScriptingRunning {
			get {
				return ((_idevice.DeviceType == GALVONIADeviceType.SOL) && (((SolDevice)_idevice).IsScriptingRunning));
			}
		}

        /// <summary>
        /// Emulation takes the version from the archive and real devices take
        /// HermesFWVersion.Version. The Version setter compares against this value.
        /// </summary>
        public override string AvailableVersion
        {
            get
            {
                return IsEmulation ? EldaTor.getRubiconArchiveVersion() : HermesFWVersion.Version;
            }
        }
    }
}
