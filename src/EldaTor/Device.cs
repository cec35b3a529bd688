/*
 * Base class for a device known to the library; it holds the device's serial number, type,
 * connection, version and status, and forwards changes of status, version and progress to
 * LibManager.EldaTorInstance as events. Firmware uploads run from a queue of pending file types.
 * initFirmwareUpdatesPending fills the queue from updateable, which compares the device's own
 * versions with ClassicFWUpdater's available files. AFirmwareFileUploaded removes the head after
 * each upload until the queue is empty, and then sets the status back to normal. Every status
 * write goes through setStatus, which also feeds a nested checker that removes a device after ten
 * seconds in communication_error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Timers;
using Com.Fenvivia.Danube.Systemcenteragent.Protobuf;
using AlroVo;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.DeviceService;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using EldaTor.Rubicon;

namespace EldaTor
{
	/// <summary>
	/// Subclasses set the serial number through SetSerialNumber and fill _devicetype, _status and
	/// _firmwareVersions, and each must supply the two abstract network-version properties.
	/// </summary>
	public abstract class Device
	{
		/// <summary>
		/// Read through UpdateMode; CanUpdateFirmware accepts only Allowed.
		/// </summary>
		public enum UpdateModes 
		{ 
			Allowed,		// Standard (DEVICE can be updated to the firmware supplied by OMSC)
			OnlyForced,		// It's only possible to update the device if there is a downgrade ("3.0" -> "2.0" -> "3.1")
			NoUpdate,		// It's not possible to update the device either by force or normally ("forbidden")
			Update_TD145Slash5,	// an OMB2 of hardware TD145/5, whose firmware file is not one for it
			/// <summary>
			/// Has the same value as Allowed, so any test against Allowed also matches
			/// Update_Normal.
			/// </summary>
			Update_Normal = Allowed,
		}

        public enum StatiUpgradeNetwork
        {
            normal,
            upgrade_net11_recomended,
            downgrade_net10_recomended,
            device_replace_recomended,
            upgrade_net11_required,
        };

        /// <summary>
        /// Written through Status, which sends every write through setStatus; PreventsShutdown and
        /// AFirmwareFileUploaded test against groups of these values.
        /// </summary>
        public enum Stati
        {            
			uninitialized,
            unkown,
            normal,
            booting,
		    rangechecking,
		    start_rangechecking,
		    waiting_for_firmware_update,
		    online_updating,
		    online2_updating,
		    online3_updating,
		    bly_updating,
		    desktop_updating,
		    fonts_updating,
		    rfchannelnumber_updating,
		    versionnumber_updating,
		    ombtype_updating,
		    omb2type_updating,
		    license_updating,
		    logfile_downloading, 
            logfile_compressing, 
            setting_log_filter, 
            FW_updating, 
            requesting_status,
            requesting_hermessetup, 
            writing_hermessetup, 
            file_upload, 
            keyboard_testing, 
            successfullyUpdatedMessagebox, 
            cabletesting, 
            columbus_check,
            communication_error,
			printing,
            beltprinterimages,
            unusable,
            fwupgradefinished,
            waiting_for_cabletest,
            timeout_retry
		}

        /// <summary>
        /// Creation-order number taken from the static counter cnt in the constructor: the first
        /// Device of any subclass gets 1, the second 2, and so on.
        /// </summary>
        public int NrOfDevice = 0;
        private static int cnt = 0;
        /// <summary>
        /// Queue of file types still to upload. The head is the file in progress, and
        /// AFirmwareFileUploaded removes it. FirwareUpgradesPending and AFirmwareFileUploaded both
        /// treat null as nothing pending.
        /// </summary>
        public LinkedList<FirmwareVersion.firmwareVersionTypes> firmwareVersionsPending;
        /// <summary>
        /// reset clears this flag on every call; while it is set, reset treats a power-on as the
        /// end of an interrupted upload.
        /// </summary>
        public bool UploadOfFirmwareFileInProgress = false;
        /// <summary>
        /// when the device needs a firmware file - does it answer with 'new-status-message' or does it need an explicit ok?
        /// </summary>
        public bool powerOnSendsFirmware = false;
        
        /// <summary>
        /// if there is just an update-reminder existing, but its disallowed to actually do the update this mode is choosen.
        /// if this mode is choosen, then there have to be an exception - when there's just an upgrade from '3x' to '3y' the update is allowed
        ///     - any other method doesn't seem to be a goot thing for the end-user cause he may use escapes in the middle of the update :(
        /// </summary>
        protected UpdateModes _updateMode = UpdateModes.Allowed;

        #region private attributes
        /// <summary>
        /// Equals and GetHashCode rest on this value alone, so it must stay fixed while the device
        /// sits in a hashed collection.
        /// </summary>
        private int _serialnumber = 0;
        protected DeviceCategories _category;
        protected GALVONIA.ZalmetroDRV.Devices.IDevice _idevice;
        /// <summary>
        /// Versions reported by the device itself; updateable compares each entry against the
        /// available files of the same type.
        /// </summary>
        protected List<FirmwareVersion> _firmwareVersions = new List<FirmwareVersion>();
        private Connector _connector;
        private System.Net.IPAddress _IPAddress;
        private GALVONIA.ZalmetroDRV.HermesManager.ConnectionType _connectionType;
        protected int _progress = 0;
        private IFWUpgrader _fwUpdater;
        private string _version;
        protected string _statusAdditionalInfo = "";  // besonders intressant beim series/branch-update ... (ich glaub 'impossible to update: because ...')
        protected Stati _status = Stati.unkown;
        private string _fontFilename;
        private StatiUpgradeNetwork _upgradeNetworkStatus;
        /// <summary>
        /// Created per device in the constructor and given every status by setStatus.
        /// </summary>
        private CommunicationErrorCheck _communicationErrorCheck = null;
        protected DeviceType _devicetype;
        #endregion

        public Device()
        {
            // cnt is static and shared by all Device instances, so numbers are never reused within
            // a run.
            NrOfDevice = ++cnt;
            _communicationErrorCheck = new CommunicationErrorCheck(this);
        }
    
		public void fireDeviceAppearedEvent()
		{
			// Forwards to the library-wide instance, which raises the appeared event for this
			// device.
			LibManager.EldaTorInstance.fireDeviceAppearedEvent(this);
		}

		public void fireDeviceDisappearedEvent()
		{
			LibManager.EldaTorInstance.fireDeviceDisappearedEvent(this);
		}

		/// <summary>
		/// Moves the upload queue on. The head is removed only while the status is one of the
		/// update states listed below, and the BLY-uploaded event fires first if the head was a
		/// menu card. For example, in online_updating with the queue [Online, Online2,
		/// FirmwareUpdatedSuccessfullyMessage], the first call drops Online and keeps the status;
		/// after the third call the queue is empty and the status becomes normal. In any other
		/// state nothing is removed, but an already empty queue still resets the status.
		/// </summary>
		public void AFirmwareFileUploaded()
		{
			Device device = this;

			if (device.Status == Device.Stati.online_updating ||
				device.Status == Device.Stati.bly_updating ||
				device.Status == Device.Stati.desktop_updating ||
				device.Status == Device.Stati.fonts_updating ||
				device.Status == Device.Stati.FW_updating ||
				device.Status == Device.Stati.online2_updating ||
				device.Status == Device.Stati.online3_updating ||
				device.Status == Device.Stati.successfullyUpdatedMessagebox)
			{
				if (device.firmwareVersionsPending != null && device.firmwareVersionsPending.Count > 0)
				{
					if (device.firmwareVersionsPending.First.Value == FirmwareVersion.firmwareVersionTypes.BLYMenuCard)
					{
						LibManager.EldaTorInstance.fireBLYUploadedEvent(this);
					}
					device.firmwareVersionsPending.RemoveFirst();
				}
			}

			if (device.firmwareVersionsPending == null || device.firmwareVersionsPending.Count == 0)
			{
				try
				{
					// Goes through setStatus, which fires events and updates the
					// communication-error check; a failure there is logged instead of thrown.
					device.Status = Device.Stati.normal;
				}
				catch (Exception e)
				{
					AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.Statechange, "Could not change state: " + e.ToString() );
				}            
			}            		
		}	
		
		
		/// <summary>
		/// Casts _idevice to IHermesDevice and then to ISol, so any other device object throws an
		/// InvalidCastException. The subscription is made only when both Major and Minor are at
		/// least 1: version 1.1 subscribes and 1.0 does not.
		/// </summary>
		public void enablePowerStateEvents()
		{
			// now interessiert es uns, ob ein Gerät ausgeschaltet wird, vor allem Leos sind dahingehend interessant! grr
			IHermesDevice hdevice = (IHermesDevice)_idevice;
			ISol isol = (ISol)hdevice;

			// in der ersten version gab es leider keine power-ready-events
			if (isol.Version.Major >= 1  && isol.Version.Minor >= 1)
			{
				isol.DeviceService.EnablePowerStateEvents();
				isol.DeviceService.PowerStateChanged += onPowerStateChanged;
			}

		}
		
		public void onPowerStateChanged(object sender, GALVONIA.ZalmetroDRV.Hermes.DeviceService.PowerStateChangedEventArgs e)
		{
			// Only POWEROFF is handled, by reporting the device as gone; every other power state
			// is ignored.
			if (e.PowerState == GALVONIA.ZalmetroDRV.Hermes.DeviceService.PowerState.POWEROFF)
			{
				AlroVo.ZalmetroLog.WriteLine(Serialnumber + " onPowerStateChanged: hier gerät abschalten()");
				fireDeviceDisappearedEvent();
			}
		}
		
		
		public bool PreventsShutdown
		{
			get
			{
				// True while the status is any of the listed busy states, or
				// waiting_for_firmware_update, which is ORed in separately. For example, printing
				// gives true and normal gives false.
				return !(this.Status != Device.Stati.beltprinterimages 
                    && this.Status != Device.Stati.bly_updating 
                    && this.Status != Device.Stati.cabletesting
                    && this.Status != Device.Stati.desktop_updating 
                    && this.Status != Device.Stati.file_upload 
                    && this.Status != Device.Stati.logfile_downloading 
                    && this.Status != Device.Stati.logfile_compressing 
                    && this.Status != Device.Stati.fonts_updating 
                    && this.Status != Device.Stati.FW_updating 
                    && this.Status != Device.Stati.online_updating 
                    && this.Status != Device.Stati.online2_updating 
                    && this.Status != Device.Stati.online3_updating 
                    && this.Status != Device.Stati.printing
					&& this.Status != Device.Stati.rangechecking 
                    && this.Status != Device.Stati.start_rangechecking) || (this.Status == Device.Stati.waiting_for_firmware_update);
			}
		}






		#region serial-connection

		public Connector Connector
		{
			get { return _connector; }
			set { _connector = value; }
		}

		#endregion

		#region IP-connection

		// only one of these properties is of interest
		public System.Net.IPAddress IPAddress
		{
			get { return _IPAddress; }
			set { _IPAddress = value; }
		}

		public GALVONIA.ZalmetroDRV.HermesManager.ConnectionType ConnectionType
		{
			get { return _connectionType; }
			set { _connectionType = value; }
		}
				
		public Boolean DeviceOverIP
		{
			// Same test as isConnectedViaIP.
			get { return _connectionType == GALVONIA.ZalmetroDRV.HermesManager.ConnectionType.IP; }
		}

		#endregion
		
		#region device-object

		public IDevice IDevice
		{
			get { return _idevice; }
			set 
			{ 
				_idevice = value;
				// For a HermesDevice, its address is copied into IPAddress on assignment; for
				// other devices IPAddress keeps its previous value.
				if( value is GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice )
					IPAddress = ((GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice)value).IPAddress;
			}
		}

		#endregion

		#region Firmware-updates

		internal IFWUpgrader fwUpdater
		{
			get { return _fwUpdater; } 
			set { _fwUpdater = value; }
		}

        public abstract System.Version AvailableNetworkVersion
        {
            get;
        }

        public abstract System.Version NetworkVersion
        {
            get;
        }

        // Online-Version should be used only for non-caesars
		public virtual string AvailableVersion
		{
			get { return String.Empty; }
		}

		public virtual string Version
		{			
			set
			{
				// The updated event fires only when the string changes, so setting the same
				// version twice raises one event.
				if (value != _version)
				{
					this._version = value;
					LibManager.EldaTorInstance.fireDeviceUpdatedEvent(this);
				}									
			}
			get { return _version; }
		}
	
		public virtual UpdateModes UpdateMode
		{
			// Returns the stored mode; DeviceHandheld recomputes it in its Version setter.
			get { return _updateMode; }
		}

		#endregion

		#region category

		public DeviceCategories Category
		{
			get
			{
				// RUBICON, UNDEFINED and any type not listed here fall to unknown.
				switch (Devicetype)
				{
					case DeviceType.LEO:
					case DeviceType.LEO_2:
					case DeviceType.MAX:
					case DeviceType.DON:
					case DeviceType.HERMES:
					case DeviceType.CAESAR:
					case DeviceType.RF_PRINTERSTATION:
						return DeviceCategories.mobile;
					case DeviceType.OMB:
					case DeviceType.OMB_SLAVE:
					case DeviceType.OMB_2:
					case DeviceType.OMB_3:
						return DeviceCategories.ombs;
					case DeviceType.OMT:
					case DeviceType.ROUTER:
						return DeviceCategories.omrs_and_omts;
					default:
						return DeviceCategories.unknown;
				}
			}
		}

		#endregion
		
		#region properties

        public int FirwareUpgradesPending
		{
			// Counts the queued file types, and gives 0 when the queue is null.
			get { if(firmwareVersionsPending!=null) return firmwareVersionsPending.Count; else return 0; }
		}

		public string FontFilename
		{
			get { return _fontFilename; }
			set { _fontFilename = value; }
		}
		
		protected int SetSerialNumber
		{
			// Write-only; subclasses set the serial number through it, as DeviceHandheld's
			// constructor does.
			set { this._serialnumber = value; }
		}

		public int Serialnumber
		{
			get { return this._serialnumber; }
		}

        public virtual string SerialnumberAsText
        {
            get { return Serialnumber.ToString(); }
        }

        public int Progress
        {
            get
            {
                return this._progress;
            }
            set
            {
                // The progress event fires only when the value changes. For CAESAR and HERMES the
                // value is also sent using _idevice.SerialNumber, so those types need IDevice set
                // before progress changes.
                if (_progress != value)
                {
                    _progress = value;
                    LibManager.EldaTorInstance.fireProgressChangedEvent(this);
                    if (_devicetype == DeviceType.CAESAR || _devicetype == DeviceType.HERMES)
                    {
                        LibManager.EldaTorInstance.sendProgress2SolDevice(_idevice.SerialNumber, _progress);
                    }
                }
            }
        }

        public string StatusAdditionalInfo
        {
            get { return this._statusAdditionalInfo; }
            set { _statusAdditionalInfo = value; }
        }

		public Stati Status
		{
			get { return this._status; }
			
			set 
            {
                // Every write goes through setStatus, even when the value is unchanged.
                setStatus(value, false);
            }
		}

        public StatiUpgradeNetwork UpgradeNetworkStatus 
        {
            get
            {
                return this._upgradeNetworkStatus;
            }
            set
            {
                this._upgradeNetworkStatus = value;
            }
        }

		private void setStatus(Stati value, bool force)
		{
            // Rangelog receives the old and new status before the new one is stored.
            Rangelog.notifyStatusChange(this, this._status, value);
			AlroVo.ZalmetroLog.WriteLine("STATUS of " + NrOfDevice + " " + Serialnumber + " set to: " + value + " old status=" +  this._status);
			Stati oldstatus = this._status;
			this._status = value;
			// The state-changed event fires only on a real change, but the lines below run on
			// every call.
			if( this._status != oldstatus )
				LibManager.EldaTorInstance.fireStateChangedEvent(this);

            // When the serially connected device, matched by serial number, gets
            // communication_error, every RS485 router is set to communication_error too, and each
            // of those writes runs the router's own setStatus. Any exception from that loop is
            // swallowed.
            if (this._status == Stati.communication_error && EldaTor.Rs232Device != null && EldaTor.Rs232Device.Serialnumber == Serialnumber)
            {
                try
                {
                    foreach (DeviceRouter router in EldaTor.Rs485Devices)
                        router.Status = Stati.communication_error;
                }
                catch
                {
                }
            }

            // Runs on every call, including an unchanged status, because the check measures how
            // long communication_error lasts across repeated writes.
            _communicationErrorCheck.SetStatus(this._status);
		}
		
		public DeviceType Devicetype
		{
			get { return this._devicetype; }
		}
		#endregion

		#region dynamic properties

        /// <summary>
        /// Umwandlung des gecheckten Stings in Versionsobject
        /// </summary>
		public Version DeviceVersion
		{
			// Any parse failure gives 0.0: a null Version or a string such as "3.3Q" throws inside
			// the Version constructor and is caught.
			get { try { return new Version(this.Version); } catch { return new Version(); } }
		}

		public Version AvailableFirmwareVersion
		{
			// Uses the same parsing and the same 0.0 fallback, applied to AvailableVersion.
			get { try { return new Version(this.AvailableVersion); } catch { return new Version(); } }
		}
		#endregion

		#region methods

		#region properties

		/// <summary>
		/// Is there any way updating firmware via OMSC?   -   if not: this device supports ONLINE mode only
		/// </summary>
		public bool CanUpdateFirmware
		{
			get 
			{
                // False for OMB and UNDEFINED in any mode, and for any mode other than Allowed
                // (Update_Normal counts as Allowed).
                return this._devicetype != DeviceType.OMB && _devicetype != DeviceType.UNDEFINED && UpdateMode == UpdateModes.Allowed; 
			}
		}

        #region Bluetooth stuff
        private bool hasBluetooth = false;
        #endregion

        /// <summary>
        /// initFirmwareUpdatesPending sets this to the queue length, which includes the final
        /// success-message entry.
        /// </summary>
        public int TotalNrFirmwareUpdates = 0;
        public bool HasBluetooth
        {
            get
            {
                return hasBluetooth;
            }
            set
            {
                hasBluetooth = value;
            }
        }

		#endregion

        #region public functions
		/// <summary>
		/// Handles a power-on of the device. With an upload in progress, the queue is dropped, the
		/// device is reported gone and the status is set to normal. With nothing queued, the status
		/// is set to normal and a handheld gets an action-started event. With files still queued,
		/// the status is left alone. In every case the in-progress flag is cleared and progress
		/// returns to 0, which fires a progress event if it was not already 0.
		/// </summary>
		public virtual void reset()
		{
			if (UploadOfFirmwareFileInProgress)
			{
				AlroVo.ZalmetroLog.WriteLine(Serialnumber + " Device has been turned off and on. reset everything"); 
				firmwareVersionsPending.Clear();
                fireDeviceDisappearedEvent();
                Status = Stati.normal;
			}
			else if (firmwareVersionsPending == null || firmwareVersionsPending.Count == 0)
			{
				AlroVo.ZalmetroLog.WriteLine(Serialnumber + " Why ever this PowerOn comes - no fw-update");                
                Status = Stati.normal;
                if (this is DeviceHandheld)
                    LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)this, false, false, EldaTor.ShutDownAction.None);
			}
			else
			{				
				AlroVo.ZalmetroLog.WriteLine("During FW-Upgrade - dont chenge status "+ Status + " of " + Serialnumber );
			}

			UploadOfFirmwareFileInProgress = false;
			Progress = 0;
		}
	
		public bool isConnectedViaIP()
        {
			return ConnectionType == GALVONIA.ZalmetroDRV.HermesManager.ConnectionType.IP;
		}

		public void addFirmwareVersion(FirmwareVersion firmwareVersion)
		{
			// updateable compares the entries added here; clearFirmwareVersion empties them.
			_firmwareVersions.Add(firmwareVersion);
		}

		public void clearFirmwareVersion()
		{
			_firmwareVersions.Clear();
		}

		public DeviceCategories getDeviceCategory()
		{
			// Uses a narrower mapping than Category: only DON, LEO and LEO_2 count as mobile, and
			// OMT and ROUTER as ombs. Every other type gives unknown, including types that
			// Category places elsewhere.
			if (_devicetype == DeviceType.DON || _devicetype == DeviceType.LEO || _devicetype == DeviceType.LEO_2)
			{
				return DeviceCategories.mobile;
			}
			else if (_devicetype == DeviceType.OMT || _devicetype == DeviceType.ROUTER)
			{
				return DeviceCategories.ombs;
			}
			else return DeviceCategories.unknown;

		}

		public void dumpVersions()
		{
			AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmwareVersionInfo, "device's versions");
			AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmwareVersionInfo, "=================");
			// Writes one log line per entry of _firmwareVersions, using the entry's ToString.
			foreach (FirmwareVersion version in _firmwareVersions)
			{
				AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmwareVersionInfo, "version: " + version);
			}
		}

		public enum DeviceCategories
		{
			mobile,
			ombs,
			omrs_and_omts,
			unknown,
		};


		public enum DeviceType
		{
			LEO = 0,
			LEO_2 = 0x20,
			MAX = 0x40,
			DON = 0x80,
			HERMES = 0xE0,  // 224
			CAESAR = 480, //0x1E0,
			OMT = 65281,
			ROUTER = 65282,
			OMB = 65283,
			OMB_SLAVE = 65284,
			OMB_2 = 65285,
			OMB_3 = 65286,
			RF_PRINTERSTATION = 2048,
			RUBICON = 960,      // 0x03C0, // 960
			UNDEFINED = 65535,
		}
        #endregion

        #region private methods

        //The Largest File Block is 32,832 Bytes (4,104 Double Words, 4,104 * 4 = 32,832).
        private static Byte[] createFirmwareWriteDatagram(int numberofbytes, int checksum, int targetblock)
        {

            // Rejects target blocks below 16 and those from 52 to 63; blocks from 16 to 51 and
            // from 64 up pass.
            if (targetblock < 16 || targetblock > 51 && targetblock < 64)
            {
                throw new Exception("Du Kopf überschreibst grad wichtige Sachen!");
            }

            // Counts whole 4096-byte blocks, rounded down: 32832 bytes gives 8 and the remaining
            // 64 bytes are not counted.
            int anzbloecke = numberofbytes / 4096;

            Byte[] datagram = new byte[8];
            datagram[0] = 0x1B;
            datagram[1] = 0xFC;
            // The block count and the checksum are each stored low byte first and cut to 16 bits,
            // so a count of 8 becomes 08 00.
            datagram[2] = (byte)anzbloecke;
            datagram[3] = (byte)(anzbloecke >> 8);
            datagram[4] = (byte)(checksum);
            datagram[5] = (byte)(checksum >> 8);
            datagram[6] = (byte)(targetblock / 2048);
            datagram[7] = 0;

            AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareWriteDatagramm, "Firmeware WRITE Datagram (1B FC ANZ_BLÖCKE ANZ_BLÖCKE CHK CHK TARGET TARGET)");
            AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareWriteDatagramm, datagram);
            return datagram;
        }

        //The Largest File Block is 32,832 Bytes (4,104 Double Words, 4,104 * 4 = 32,832).
        private static Byte[] createFirmwareUpdateDatagram(int adress, Byte[] data)
        {

            // Seven header bytes plus a 128-byte payload; data must have an even length of at most
            // 128 bytes, or the loop indexes past an array.
            Byte[] datagram = new byte[128 + 7];

            datagram[0] = 0x1B;
            datagram[1] = 0xFB;
            // The address takes four bytes, low byte first: 0x00012345 becomes 45 23 01 00.
            datagram[2] = (byte)(adress);
            datagram[3] = (byte)(adress >> 8);
            datagram[4] = (byte)(adress >> 16);
            datagram[5] = (byte)(adress >> 24);
            datagram[6] = 0;


            // Swaps each byte pair, so data 0A 0B 0C 0D is written as 0B 0A 0D 0C from offset 7;
            // payload bytes not filled stay 0.
            for (int i = 0; i < data.Length; i += 2)
            {
                //cram g erwartet initialisierungsbytes mit MSB zuerst, aber umsortiert, d.h
                datagram[i + 7] = data[i + 1];
                datagram[i + 8] = data[i];
            }

            return datagram;
        }

        // The word-add function chk() shall not be used to calculate the data checksum when the data
        // are not divisible by 4.
        private static int chk(ref byte[] Xval)
        {
            int sum = 0;
            int dblword = 0;
            int len = Xval.Length;
            // Dropping an odd trailing byte keeps the loop in bounds, so that byte is not counted.
            if (len % 2 != 0) len--;  // sonst liegt der fehler um 1 byte verschoben

            for (int i = 0; i < len; i += 2)
            {
                dblword++;

                byte s = (Byte)Xval[i + 1];
                byte t = (Byte)Xval[i];

                // Adds 16-bit words with the even-index byte as the high byte, modulo 65536: bytes
                // 12 34 56 give 0x1234, and the result always stays in 0..65535.
                sum = (sum + (s + t * 256)) % 65536;
            }

            return sum;

        }
        #endregion
		#endregion
        public override bool Equals(object obj)
        {
            // Two device connected via IP have to have the same serialnumber (cause hermes anouncer is only within one subnet)
            // two device connected via serial are never equals, because one user can only have one local device connected

            if (obj == null)
            {
                return false;
            }

            Device to_device = obj as Device;
            if (to_device == null)
            {
                return false;
            }

            // Equality uses the serial number alone, so two Device objects of any subclasses with
            // the same serial are equal.
            return this.Serialnumber.Equals(to_device.Serialnumber);
        }

        public override int GetHashCode()
        {
            // Matches Equals: equal serial numbers give equal hash codes.
            return this.Serialnumber;
        }

        /// <summary>
        /// Only an empty queue is refilled, so calling this again during an upload leaves the queue
        /// alone. If updateable finds nothing, a cannot-update reason is sent, yet the
        /// success-message entry is appended either way, so TotalNrFirmwareUpdates is at least 1.
        /// For example, if updateable gives Online, Online2 and Online3, the queue holds four
        /// entries and the total is 4.
        /// </summary>
        internal void initFirmwareUpdatesPending()
        {
            if (this.firmwareVersionsPending == null)
                this.firmwareVersionsPending = new LinkedList<FirmwareVersion.firmwareVersionTypes>();

            if (this.firmwareVersionsPending.Count == 0)
            {
                ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "suche alle firmwares die aufs gerät geladen werden müssen");
                this.firmwareVersionsPending = updateable();

                if (this.firmwareVersionsPending.Count == 0)
                {
                    CannotUpdateReason reason = CannotUpdateReason.FWTooOld;
                    // Leo2NoMenucard replaces FWTooOld only for LEO_2 in menu-card mode.
                    if (this._devicetype == DeviceType.LEO_2 && ClassicFWUpdater.UploadEntity == ClassicFWUpdater.UploadEntities.Menucard)
                        reason = CannotUpdateReason.Leo2NoMenucard;

                    LibManager.EldaTorInstance.SendCannotUpdateReason(this, reason, null);
                }
                this.firmwareVersionsPending.AddLast(FirmwareVersion.firmwareVersionTypes.FirmwareUpdatedSuccessfullyMessage);
                this.TotalNrFirmwareUpdates = this.firmwareVersionsPending.Count;
                ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, " -> " + this.TotalNrFirmwareUpdates);
            }
            else
            {
                ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.FirmewareUpdateInfo, "firmwareupdateprozess noch nicht fertig, daher nichts suchen ...");
            }
        }

        /// <summary>
        /// Lists the file types to upload: in firmware or font mode every available file newer than
        /// the device's file of the same type and device type (or, see below, forced or of another
        /// code page); in menu-card mode only menu cards.
        /// An Online entry is followed by Online2 and Online3.
        /// </summary>
        public LinkedList<FirmwareVersion.firmwareVersionTypes> updateable()
        {
            LinkedList<FirmwareVersion.firmwareVersionTypes> uf = new LinkedList<FirmwareVersion.firmwareVersionTypes>();
            // Keeps the Codepage name after its 'CODEPAGE_' prefix, to compare with each font
            // file's Codepage.
            string chosenCodepage = LibManager.EldaTorInstance.Codepage.ToString().Substring("CODEPAGE_".Length);
            foreach (FirmwareVersion version in this._firmwareVersions)
            {
                // In menu-card mode this loop adds nothing; menu cards are added further down.
                if (ClassicFWUpdater.UploadEntity != ClassicFWUpdater.UploadEntities.Menucard)
                {
                    foreach (FirmwareVersion available in ClassicFWUpdater._availableFirmwareVersions)
                    {
                        // One entry is added per matching pair of device version and available
                        // file, so two matching available files of one type queue that type twice.
                        // Outside firmware mode only fonts match.
                        if (available._deviceType == this.Devicetype)
                            if (available._firmwareVersionType == version._firmwareVersionType
                                && (ClassicFWUpdater.UploadEntity == ClassicFWUpdater.UploadEntities.Firmware
                                    || available._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.Font
                                   )
                               )
                            {

                                // Of the fonts only the chosen code page's counts. Forced, or in font mode for a font of
                                // another code page, it and the other files go even when they are not newer.
                                bool chosen = available._firmwareVersionType != FirmwareVersion.firmwareVersionTypes.Font
                                    || available.Codepage == chosenCodepage;
                                // For example, in force mode a non-font file of the device's type
                                // is queued even when it is not newer, but a font whose code page
                                // differs from the chosen one is never queued.
                                if (chosen && (available.isBetterThan(version)
                                    || EldaTor.isFirmwareUpdateForceMode()
                                    || ClassicFWUpdater.UploadEntity == ClassicFWUpdater.UploadEntities.Codepage && available.Codepage != version.Codepage))
                                {
                                    uf.AddLast(available._firmwareVersionType);
                                    if (available._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.Online)
                                    {
                                        uf.AddLast(FirmwareVersion.firmwareVersionTypes.Online2);
                                        uf.AddLast(FirmwareVersion.firmwareVersionTypes.Online3);
                                    }
                                }
                            }
                    }
                }

            }
            if (ClassicFWUpdater.UploadEntity == ClassicFWUpdater.UploadEntities.Menucard)
            {
                foreach (FirmwareVersion available in ClassicFWUpdater._availableFirmwareVersions)
                {
                    if (available._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.BLYMenuCard)
                        if (available._deviceType == this.Devicetype)
                        {
                            // AddFirst puts each menu card at the front, so several matches end up
                            // in the reverse order of the available list.
                            uf.AddFirst(available._firmwareVersionType);
                        }
                }
            }
            return uf;
        }

        /// <summary>
        /// Holds the time the device entered communication_error; dtWhenCommunicationErrorOccurred
        /// is DateTime.MaxValue whenever the device is not in that state.
        /// </summary>
        private class CommunicationErrorCheck : AlroVo.IZalmetroTimerUser
        {
            private Device device = null;
            private DateTime dtWhenCommunicationErrorOccurred = DateTime.MaxValue;

            public CommunicationErrorCheck(Device device)
            {
                this.device = device;
            }

            public void SetStatus(Stati status)
            {
                if (status == Stati.communication_error)
                {
                    // A repeated communication_error at least 10 seconds after the first removes
                    // the device at once; an earlier repeat changes nothing and keeps the first
                    // time.
                    if (dtWhenCommunicationErrorOccurred != DateTime.MaxValue)
                    {
                        if ((DateTime.Now - dtWhenCommunicationErrorOccurred).TotalSeconds >= 10)
                        {
                            AlroVo.ZalmetroLog.WriteLine("Device " + device.Serialnumber + " has communication-error for more than 10 seconds -> remove it fro OMSC");
                            AlroVo.ZalmetroTimer.StopWatching(this);
                            device.fireDeviceDisappearedEvent();
                        }
                    }
                    else
                    {
                        AlroVo.ZalmetroLog.WriteLine("Device " + device.Serialnumber + " has now communication-error");
                        dtWhenCommunicationErrorOccurred = DateTime.Now;
                        // Starts the timer watch so the device is also removed when no further
                        // status arrives; the elapsed handler checks the 10-second span again
                        // itself.
                        AlroVo.ZalmetroTimer.Watch(this, 10010);
                    }
                }
                else
                {
                    // Any other status cancels the watch and clears the start time.
                    AlroVo.ZalmetroTimer.StopWatching(this);
                    AlroVo.ZalmetroLog.WriteLine("Device " + device.Serialnumber + " is not in communication-error: " + status);
                    dtWhenCommunicationErrorOccurred = DateTime.MaxValue;
                }
            }

            public string LogId
            {
                // Names this timer user per serial number.
                get { return "CommunicationErrorCheck_" + device.Serialnumber; }
            }

            public void ZalmetroTimerElapsed(int callbackArg)
            {
                // The serially connected device is never removed here. If the status has left
                // communication_error by now, the start time is MaxValue, the span is negative and
                // nothing fires.
                AlroVo.ZalmetroTimer.StopWatching(this);
                if (device == EldaTor.Rs232Device)
                    return;

                if ((DateTime.Now - dtWhenCommunicationErrorOccurred).TotalSeconds >= 10)
                {
                    AlroVo.ZalmetroLog.WriteLine("Device " + device.Serialnumber + " has communication-error for more than 10 seconds -> remove it fro OMSC");
                    device.fireDeviceDisappearedEvent();
                }
            }
        }
	}
}
