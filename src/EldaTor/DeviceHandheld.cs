using System;
using EldaTor.Rubicon;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;
using GALVONIA.ZalmetroDRV.Devices;
using AlroVo;
using Com.Fenvivia.Danube.Systemcenteragent.Protobuf;

namespace EldaTor
{
	public class DeviceHandheld : Device
	{
        // For Rubicon Firmware updates, complete version string of OMSC emulation device
        // Look at menu ->device-emulation for more information
        private string _emulationVersion;
        private GetDeviceInfoResponse _deviceInfo;

		// does nothing if device has no versionnumber with matching type
        // called at device initialization - positions known - at firmware upgrades these positions are not relevant anymore
        public void setVersion(FirmwareVersion.firmwareVersionTypes type, string versionNumber)
        {
            byte[] versionNumberAsBytes = new byte[2];

            // handle '3.0r3' etc: only number of part '30'
            versionNumber = versionNumber.Replace(".", "");
            int digitCount = 0;
            while (digitCount < versionNumber.Length && Char.IsDigit(versionNumber[digitCount]))
                digitCount++;
            versionNumber = versionNumber.Substring(0, digitCount);
            // Dots are removed before parsing and everything from the first non-digit on is
            // dropped, e.g. "3.0" and "3.0r3" both become 30.
            int vn = Int32.Parse(versionNumber);

            // Stored as two bytes, low byte first; values above 65535 lose their high bits.
            versionNumberAsBytes[0] = (byte)vn;
            versionNumberAsBytes[1] = (byte)(vn >> 8);
            setVersion(type, versionNumberAsBytes);
        }

        // does nothing if device has no versionnumber with matching type
		public void setVersion(FirmwareVersion.firmwareVersionTypes type, byte[] versionNumber)
		{
			foreach (FirmwareVersion version in _firmwareVersions)
			{
				if (version._firmwareVersionType == type)
				{
					version.setFirmwareVersionNumber(versionNumber);
				}
			}
		}

        public override System.Version NetworkVersion
        {
            get
            {
                return new Version(1, 0);
            }
        }
        public override System.Version AvailableNetworkVersion
        {
            get
            {
                return new Version(1, 0);
            }
        }


		public static string getFontFilenamePrefix(DeviceType devicetype)
		{
			if (devicetype == DeviceType.LEO_2 || devicetype == DeviceType.LEO)
			{
				return "bb_zalmetro.";
			}
			else
			{
				return "term1.";
			}
			 		
		}
        #region constructor + destructor
		public DeviceHandheld(DeviceType devicetype, int serialnumber, int progress)
		{
			SetSerialNumber = serialnumber;
			this._devicetype = devicetype;
			this._progress = progress;
			this._status = Stati.normal;
			FontFilename = getFontFilenamePrefix(devicetype);
		}
        #endregion

        #region properties

		public override string AvailableVersion
		{
			get 
			{
                // Emulated devices report the archive version instead of the firmware file list.
                if (IsEmulation)
                    return EldaTor.getRubiconArchiveVersion();
                else
                {
                    foreach (FirmwareVersion version in ClassicFWUpdater._availableFirmwareVersions)
                    {
                        if (version._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.Online)
                        {
                            // IsEmulation is always false at this point, so the match is always on
                            // this device's own type.
                            if (version._deviceType == (IsEmulation ? DeviceType.RUBICON : this.Devicetype))
                                return  version.galvoniaVersionString();
                        }
                    }
                    return String.Empty;
                }
			}
		}			

        /// <summary>
        /// Full version string ("3.3Q/3.3.00") mit OMSC emulation device.
        /// Look at menu ->device-emulation for more information
        /// </summary>
        public string EmulationVersion
        {
            get
            {
                return _emulationVersion;
            }

            set
            {
                _emulationVersion = value;
            }
        }
        
        private static bool VersionIsNewer(string checkVersion1, string checkVersion2)
        {
            return HermesFWVersion.CompareFWVersions(checkVersion1, checkVersion2) > 0;
        }

        /// <summary>
        /// Version-number of device without accounting for downgrades: "3x", "3.3Q", "4.0N", "4.0V"
        /// </summary>
        public string VersionString
        {
            get
            {
                return IsEmulation ? EmulationVersion + "/" + this.GetDeviceInfo().FenviviaReleaseVersion : this.Version;
            }
        }

        /// <summary>
        /// Version-number of device without accounting for downgrades: "3x", "3.3Q", "3.3", "4.0N", "4.0V"
        /// </summary>
        public override string Version
        {
            get
            {
                return base.Version;
            }
            set
            {
                // Updating is allowed only when the available version is newer than the one being
                // set; otherwise only a forced update is possible. AvailableVersion is read before
                // the base setter fires its event.
                _updateMode = VersionIsNewer(this.AvailableVersion, value) ? UpdateModes.Allowed : UpdateModes.OnlyForced;
                base.Version = value;
            }
        }

        public bool IsEmulation
        {
            get
            {
                if( this._idevice is IRubiconEmulable )
                    return ((IRubiconEmulable)_idevice).IsEmulation;
                return false;
            }
        }
        #endregion
        
        internal GetDeviceInfoResponse GetDeviceInfo()
        {
            // The first successful answer is cached until reset.
            if (_deviceInfo != null) return _deviceInfo;

            if (this.IPAddress != null)
            {
                try
                {
                    using (global::EldaTor.Rubicon.RubiconChannel channel = new global::EldaTor.Rubicon.RubiconChannel(this.IPAddress))
                    {
                        RubiconApiModel rubiconApiModel = new RubiconApiModel(channel);

                        _deviceInfo= rubiconApiModel.GetDeviceInfo();
                    }
                }
                catch (Exception)
                {
                    // A failed query returns an empty response without caching it, so the next
                    // call tries again.
                    return new GetDeviceInfoResponse();
                }
            }
            else
                _deviceInfo = new GetDeviceInfoResponse();

            return _deviceInfo;
        }

        public override void reset()
        {
            base.reset();
            // After a power-on the cached device info is dropped and is queried again on next use.
            _deviceInfo = null;
        }
    }
}
