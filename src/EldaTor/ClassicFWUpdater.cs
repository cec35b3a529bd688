/*
 * Builds and holds a process-wide list of firmware, font and menu-card entries per device type
 * that can be uploaded to devices. initAvailableFirmwareVersions fills the shared static list
 * under its lock: first entries read from a network-device version text file, then, per device
 * type, font files and configured image files whose bytes supply version numbers. A static flag
 * marks the end of that initialization, and the BLYFileName setter waits for it before swapping
 * its own menu-card entries into the same list. GetFirstFWData answers lookups by device type and
 * firmware type in insertion order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlroVo;
using System.Threading;
using System.Collections;

using LANSAVAN.Customers.Galvonia.Helpers;

namespace EldaTor
{
    /// <summary>
    /// A classic firmware updater as it is used in older versions (up to v.3)
    /// </summary>
    class ClassicFWUpdater
    {
        #region public properties

        /// <summary>
        /// Set only at the end of initAvailableFirmwareVersions; the BLYFileName setter polls it
        /// every 100 ms, so setting that property before initialization completes blocks the caller
        /// until it does, and indefinitely if initialization never runs.
        /// </summary>
        private static bool  _availableFirmwareVersionsAreInitialized = false;
        public enum UploadEntities
        {
            /// <summary>
            /// Definition of entities.
            /// </summary>
            Nothing = 0,
            Firmware = 1,
            Codepage = 2,
            Menucard = 3
        };

        /// <summary>
        /// Process-wide selection of the entity to upload, starting as Firmware and shared by every
        /// caller of the property.
        /// </summary>
        private static UploadEntities _uploadEntity = UploadEntities.Firmware;
        public static UploadEntities UploadEntity
        {
	        get { return ClassicFWUpdater._uploadEntity; }
	        set { ClassicFWUpdater._uploadEntity = value; }
        }

        private static string _blyFileName = "";
        public static string BLYFileName
        {
            get {return  _blyFileName; }
            // Stores the name, then under the list lock replaces every BLYMenuCard entry with
            // exactly one each for MAX and DON, so repeated sets never accumulate entries; the new
            // entries carry no path or version number, and the file name lives only in the static
            // field.
            set 
            {
                _blyFileName = value;
                while(!_availableFirmwareVersionsAreInitialized)
                    Thread.Sleep(100);
                
                lock (_availableFirmwareVersions)
                {
                    ZalmetroLog.WriteLine("add bly " + _blyFileName);
                    _availableFirmwareVersions.RemoveAll(removeBLYFiles);
                    FirmwareVersion fw = new FirmwareVersion();
                    fw._deviceType = Device.DeviceType.MAX;
                    fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.BLYMenuCard;
                    _availableFirmwareVersions.Add(fw);
                    fw = new FirmwareVersion();
                    fw._deviceType = Device.DeviceType.DON;
                    fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.BLYMenuCard;
                    _availableFirmwareVersions.Add(fw);
                    dumpAvailableFirmwareVersions();
                }
            }
        }
        #endregion
        /// <summary>
        /// Root folder for font and image files; initAvailableFirmwareVersion builds every local
        /// path from it, so it must be assigned before that runs.
        /// </summary>
        public static string _firmwarePath;
        /// <summary>
        /// Shared list of every known entry; writers in this class lock on the list itself, while
        /// GetFirstFWData and dumpAvailableFirmwareVersions read it without taking the lock.
        /// </summary>
        public static List<FirmwareVersion> _availableFirmwareVersions = new List<FirmwareVersion>();
        /// <summary>
        /// Resets errors to null and lets each per-type scan append a newline plus "TYPE - file"
        /// for every missing required image; for example a missing router image "a.bin" yields a
        /// newline followed by "ROUTER - a.bin". Entries are appended without clearing, so a second
        /// call adds them again.
        /// </summary>
        public static void initAvailableFirmwareVersions(string firmwarepath, ref string errors)
        {
            errors = null;
            lock (_availableFirmwareVersions)
            {
                // Network-device entries go in before any local file is scanned, so GetFirstFWData
                // returns them ahead of file-derived entries of the same device and firmware type,
                // for example an OMB Online entry.
                foreach (var fw in GetNetworkDevicesFirmware())
                {
                    _availableFirmwareVersions.Add(fw);
                }
                // Assigned before the per-type loop because every path built in
                // initAvailableFirmwareVersion starts from this field.
                _firmwarePath = firmwarepath;
                foreach (Device.DeviceType deviceType in Enum.GetValues(typeof(Device.DeviceType)))
                {
                    initAvailableFirmwareVersion(deviceType, ref errors);
                }
                dumpAvailableFirmwareVersions();
                // Set last and still inside the lock, so a waiting BLYFileName setter proceeds
                // only after the list is complete and then waits on the same lock until this
                // method releases it.
                _availableFirmwareVersionsAreInitialized = true;
            }
        }

        /// <summary>
        /// Reads one entry per line in the form "name:version", located through
        /// EldaTor.getFirmwarePath() rather than _firmwarePath. Lines are split on the platform
        /// newline sequence, and a line with other than two non-empty colon-separated parts, an
        /// unknown name, an unmapped type or a malformed version is skipped; a missing file yields
        /// an empty list. Example: "OMB2:1.4.2" becomes an Online entry for OMB_2 with version
        /// 1.4.2.
        /// </summary>
        private static IList<FirmwareVersion> GetNetworkDevicesFirmware()
        {
            string nwDevicesFile = System.IO.Path.Combine(EldaTor.getFirmwarePath(), "nw_devices_versions.txt");
            if (!System.IO.File.Exists(nwDevicesFile))
                return new FirmwareVersion[0];
            StreamReader stream = new StreamReader(nwDevicesFile);
            string fileAsString = stream.ReadToEnd();
            stream.Close();
            List<string> entries = new List<string>(fileAsString.Split(new string[] { Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries));
            List<FirmwareVersion> fwvs = new List<FirmwareVersion>();
            foreach (string entry in entries)
            {
                string[] cols = entry.Split(new string[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length == 2)
                {
                    Device.DeviceType? devType = null;
                    AlroVo.FWNetworkDeviceType? nwDevType = null;
                    try
                    {
                        // A name that is not a member of the enum makes Enum.Parse throw; the
                        // catch turns that into null so the line is skipped.
                        nwDevType = (AlroVo.FWNetworkDeviceType)Enum.Parse(typeof(AlroVo.FWNetworkDeviceType), cols[0]);
                    }
                    catch { nwDevType = null; }
                    if (nwDevType != null)
                    {
                        // Several network types fold onto one device type: both OMT roles map to
                        // OMT, and Router, Router2 and Columbus all map to ROUTER, so one file can
                        // yield several ROUTER entries; a type without a case leaves devType null.
                        switch (nwDevType.Value)
                        {
                            case FWNetworkDeviceType.OMB: devType = Device.DeviceType.OMB; break;
                            case FWNetworkDeviceType.OMB2: devType = Device.DeviceType.OMB_2; break;
                            case FWNetworkDeviceType.OMB3: devType = Device.DeviceType.OMB_3; break;
                            case FWNetworkDeviceType.OMT_Master: devType = Device.DeviceType.OMT; break;
                            case FWNetworkDeviceType.OMT_Slave: devType = Device.DeviceType.OMT; break;
                            case FWNetworkDeviceType.Router: devType = Device.DeviceType.ROUTER; break;
                            case FWNetworkDeviceType.Router2: devType = Device.DeviceType.ROUTER; break;
                            case FWNetworkDeviceType.Columbus: devType = Device.DeviceType.ROUTER; break;
                        }
                        if (devType != null)
                        {
                            // A version that is not well formed skips this line only.
                            Version nwDevVer;
                            try { nwDevVer = new Version(cols[1].Trim()); }
                            catch { continue; }
                            var fwv = new FirmwareVersion()
                            {
                                _deviceType = devType.Value,
                                _networkDeviceType = nwDevType.Value,
                            };
                            fwv.setFirmwareVersionNumber(nwDevVer);
                            fwv._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Online;
                            fwvs.Add(fwv);
                        }
                    }
                }
            }
            return fwvs;
        }

        /// <summary>
        /// Adds entries for one device type from local files in this order: missing required images
        /// are reported in errors, then one Font entry per codepage whose font file exists, then up
        /// to one entry per optional "desktop" and "online" image setting. Nothing at all is done
        /// in MCDownloaderMode.
        /// </summary>
        public static void initAvailableFirmwareVersion(Device.DeviceType deviceType, ref string errors)
        {
            if (LibManager.EldaTorInstance.MCDownloaderMode)
                return;

            FirmwareVersion fw = null;

            // Only ROUTER, OMB and OMB_2 have a required image, which is only checked for
            // existence and never becomes an entry; ROUTER and OMB use the fixed folders "Router"
            // and "OMB", while OMB_2 uses its enum name as folder.
            if (deviceType == Device.DeviceType.ROUTER || deviceType == Device.DeviceType.OMB)
            {
                string filename = (string)EldaTor._appSettings["updateable_" + deviceType + "_image"];
                string path;
                if (deviceType == Device.DeviceType.ROUTER)
                    path = Path.Combine(_firmwarePath, "Router");
                else
                    path = Path.Combine(_firmwarePath, "OMB");
                string fullname = Path.Combine(path, filename);
                if (!File.Exists(fullname))
                    errors += Environment.NewLine + deviceType.ToString() + " - " + filename;
            }

            if ((deviceType == Device.DeviceType.OMB_2))
            {
                string filename = (string)EldaTor._appSettings["updateable_" + deviceType + "_image"];
                string fullname = Path.Combine(Path.Combine(_firmwarePath, deviceType.ToString()), filename);
                if (!File.Exists(fullname))
                    errors += Environment.NewLine + deviceType.ToString() + " - " + filename;
            }
            

            // Font paths join the firmware path, the device type name and the codepage's font
            // filename with "/" separators; a codepage without a file is skipped silently.
            foreach (EldaTor.Codepages codepage in Enum.GetValues(typeof(EldaTor.Codepages)))
            {
                string fontfile = _firmwarePath + "/" + deviceType + "/" + FirmwareVersion.getFontFilename(codepage, deviceType);
                if (File.Exists(fontfile))
                {
                    BinaryReader br;
                    try
                    {
                        br = new BinaryReader(File.Open(fontfile, FileMode.Open, FileAccess.Read));
                        // A wrong length is only logged; the file is still read and registered
                        // below.
                        if (br.BaseStream.Length != 49152)
                        {
                            ZalmetroLog.WriteLine("ERROR!!! Font file has " + br.BaseStream.Length + " byte, expected 49152");
                        }
                        //the five important bytes are the last:
                        br.BaseStream.Position = br.BaseStream.Length - 5;
                        // Of the last five bytes, bytes 4 and 3 give the version number and the
                        // sequence from byte 0 is passed to codepageBytesToString.
                        byte[] fifthChecksumByte = br.ReadBytes(5);
                        br.Close();

                        fw = new FirmwareVersion();
                        fw._deviceType = deviceType;
                        fw.setFirmwareVersionNumber(fifthChecksumByte[4], fifthChecksumByte[3]);
                        fw.Codepage = FirmwareVersion.codepageBytesToString(fifthChecksumByte, 0);
                        fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Font;
                        fw.Path = fontfile;
                        _availableFirmwareVersions.Add(fw);
                        ZalmetroLog.WriteLine("registered frimwareVersion: " + fw);
                    }
                    catch (Exception e)
                    {
                        // An unreadable font file is logged and skipped, and the scan continues
                        // with the next codepage.
                        ZalmetroLog.WriteLine("ERROR! could not open: " + fontfile + " for reading. file not available for firmware updates" + Environment.NewLine + e.ToString());
                    }
                }
            }
            // Both settings are optional; the entry type comes from the image header text, not
            // from which setting named the file, so a file configured as online whose header says
            // Desktop registers as Desktop.
            string[] suffixes = new string[]{"desktop","online"};
            foreach(var suffix in suffixes)
            {
                BinaryReader br = null;
                String selector = "updateable_" + deviceType + "_" + suffix;
                if(!EldaTor._appSettings.ContainsKey(selector))
                    continue; //It's optional
                string imagefile = EldaTor._appSettings[selector];
                string imagefiledata = Path.Combine(Path.Combine(_firmwarePath, deviceType.ToString()), imagefile);
                try
                {
                    if (File.Exists(imagefiledata))
                    {
                        br = new BinaryReader(File.Open(imagefiledata, FileMode.Open, FileAccess.Read));
                        // A file shorter than 48 bytes leaves the array short, and the indexing
                        // below then throws out of this method after the finally block has closed
                        // the reader.
                        byte[] headerbytes = br.ReadBytes(48);

                        string headerString = "";
                        // Takes only the second byte of each pair at offsets 9 to 47, giving a
                        // 20-character string; for example bytes 8 and 9 contribute just the
                        // character of byte 9.
                        for (int i = 8; i < 48; i += 2) //this is a mizzsed hack but it works....
                        {
                            string theChar = clsVB.Chr(headerbytes[i + 1]);
                            headerString = headerString + theChar;
                        }

                        // Checked in the order Desktop, Onlin, Setup, so a header containing
                        // several markers takes the first match and a header with none adds
                        // nothing. In each branch a failed signature check skips the file, with
                        // the finally block still closing the reader, and header bytes 0 and 1
                        // supply the version number.
                        if (headerString.Contains("Desktop"))
                        {
		                    if( !isCorrectFirmwareSIgnature( headerbytes ) ) 
		                    {
			                    continue;
		                    }
                            fw = new FirmwareVersion();
                            fw._deviceType = deviceType;
                            fw.setFirmwareVersionNumber(headerbytes[0], headerbytes[1]);
                            fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Desktop;	
                            fw.Path = imagefiledata;
                            _availableFirmwareVersions.Add(fw);
                        }
                        else if (headerString.Contains("Onlin"))
                        {
		                    if( !isCorrectFirmwareSIgnature( headerbytes ) ) 
		                    {
			                    continue;
		                    }
                            fw = new FirmwareVersion();
                            fw._deviceType = deviceType;
                            fw.setFirmwareVersionNumber(headerbytes[0], headerbytes[1]);
                            fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Online;
                            fw.Path = imagefiledata;
                            _availableFirmwareVersions.Add(fw);
		                }
                        else if (headerString.Contains("Setup"))
                        {
		                    if( !isCorrectFirmwareSIgnature( headerbytes ) ) 
		                    {
			                    continue;
		                    }
                            fw = new FirmwareVersion();
                            fw._deviceType = deviceType;
                            fw.setFirmwareVersionNumber(headerbytes[0], headerbytes[1]);
                            fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Setup;
                            fw.Path = imagefiledata;
                            _availableFirmwareVersions.Add(fw);
		                }
                    }
                    

                }
                finally
                {
                    if (br != null)
                    {
                        br.Close();
                    }
                }
            }           
        }

        /// <summary>
        /// Compares header offsets 2 to 5 with four fixed byte values; callers must pass at least
        /// six bytes or the indexing throws.
        /// </summary>
        private static bool isCorrectFirmwareSIgnature(byte[] atLeastTheFirstSixBytesOfFile)
        {
            return (atLeastTheFirstSixBytesOfFile[2] == 0x55 &&//U
                    atLeastTheFirstSixBytesOfFile[3] == 0xAA &&
                    atLeastTheFirstSixBytesOfFile[4] == 0xA5 &&//¥
                    atLeastTheFirstSixBytesOfFile[5] == 0x5A);//Z
        }
        /// <summary>
        /// This method outputs all available firmware versions. It is intended for debugging purpose. after the initAvailbleFirmware Versions()-method has been called!
        /// </summary>
        public static void dumpAvailableFirmwareVersions()
        {
            // Iterates the shared list without locking; both callers in this class invoke it while
            // holding the list's lock.
            foreach (var fw in _availableFirmwareVersions)
		        ZalmetroLog.log(ZalmetroLog.LogType.FirmwareVersionInfo, "successfully determined available Firmware: " + fw);
        }
        /// <summary>
        /// Internal helper method. returns true if the firmware version specified is a bly firmware version. used to remove this specific
        /// firmware version from the list.
        /// </summary>
        private static bool removeBLYFiles(FirmwareVersion firmwareVersion)
        {
            return (firmwareVersion._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.BLYMenuCard);
        }
        /// <summary>
        /// Returns the first available firmware version of the given device type and firmware type, or null.
        /// </summary>
        /// <param name="devType"></param>
        /// <param name="fwType"></param>
        public static FirmwareVersion GetFirstFWData(Device.DeviceType devType, FirmwareVersion.firmwareVersionTypes fwType)
        {
            // Linear search in insertion order, so the earliest added match wins; no lock is taken
            // here.
            foreach (FirmwareVersion fwData in _availableFirmwareVersions)
            {
                if (fwData._deviceType == devType && fwData._firmwareVersionType == fwType)
                    return fwData;
            }
            return null;
        }

    }
}
