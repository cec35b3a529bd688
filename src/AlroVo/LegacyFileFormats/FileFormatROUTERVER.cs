using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace AlroVo.LegacyFileFormats {
    /// <summary>
    /// Wrapper-Class for handling/parsing firmware-files
    /// </summary>
    class FileFormatROUTERVER {
        /// <summary>
        /// Return a List of all supported DeviceTypes.
        /// These may then optionally be supplied as ctor-arg.
        /// </summary>
        public static List<DeviceType> supportedDeviceTypes() {
            // The constructor accepts only these types and throws for any other.
            return new List<DeviceType>() { DeviceType.OMB, DeviceType.ROUTER, DeviceType.OMT };
        }

        /// <summary>
        /// The absolute filename for the firmware to be parsed.
        /// </summary>
        string _absoluteFirmwareFilename;
        private System.IO.FileStream _fs;
        	
	    /// <summary>
	    /// This flag is static, so one successful construction marks every later instance as
	    /// initialized.
	    /// </summary>
	    static bool _initialized=false;
	    int _startsector=0;
	    int _sectorlength=0;
	    int _targetsector=0;
	
        /// <summary>
        /// Create a new instance for parsing the supplied firmware-file, for
        /// the supplied device-type.
        /// Note: The firmware is not parsed already here.
        /// </summary>
        /// <param name="absoluteFirmwareFilename">The absolute path to a firmware-file.</param>
        /// <param name="deviceType">The type of the device the file is used for.</param>
	    public FileFormatROUTERVER(string absoluteFirmwareFilename, DeviceType deviceType)
	    {
            this._absoluteFirmwareFilename = absoluteFirmwareFilename;

            bool deviceTypeSupported = false;
            StringBuilder deviceTypesSupportedList = new StringBuilder();
            foreach (DeviceType dt in supportedDeviceTypes()) {
                deviceTypesSupportedList.Append(dt.ToString() + ", ");
                if (dt == deviceType) {
                    deviceTypeSupported = true;
                    break;
                }
            }
            if (!deviceTypeSupported) {
                deviceTypesSupportedList.Remove(deviceTypesSupportedList.Length - 2, 2);
                deviceTypesSupportedList.Insert(0, "FileFormatROUTERVER expects one of the following device-types: ");
                ZalmetroLog.WriteLine(deviceTypesSupportedList.ToString());
                throw new ArgumentException(deviceTypesSupportedList.ToString(), "deviceType");
            }

            string debugMessage;
            if (!File.Exists(absoluteFirmwareFilename)) {
                debugMessage = "Firmware-file does not exist: " + absoluteFirmwareFilename;
                ZalmetroLog.WriteLine(debugMessage);
                throw new ArgumentException(debugMessage, "absoluteFirmwareFilename");
            }
	
	        _fs = System.IO.File.OpenRead(absoluteFirmwareFilename);
	        byte[] buf = new byte[16];
	        // The header is only checked to be 16 bytes long; its contents are not used.
	        if (_fs.Read(buf, 0, 16) != 16) {
                debugMessage = "Could not read the first 16 header bytes of firmware-file: " + absoluteFirmwareFilename;
                ZalmetroLog.WriteLine(debugMessage);
                throw new InvalidDataException(debugMessage);
            }
	        _fs.Close();
	    
	        // The start sector and length are fixed per type, not read from the file. An OMB or
	        // router image is read from byte 192*128 = 24576 for 448 blocks of 128 bytes.
	        if (deviceType == DeviceType.OMB || deviceType == DeviceType.ROUTER)
	           {
		            _startsector = 192;
		            _sectorlength = 448;
	           }
	        if (deviceType == DeviceType.OMT)
	           {
		            _startsector = 64;
		            _sectorlength = 576;
	            }

	        // Target sectors start at the start sector and keep counting in this field. Each
	        // call starts again from the start sector.
	        _targetsector = _startsector;
		    _initialized = true;
	    }
	
        /// <summary>
        /// Get the update-telegrams to be sent to the suported device represented by this
        /// instane of FileFormatROUTERVER, by parsing the file used to instantiate this
        /// instance.
        /// </summary>
        /// <param name="appendRebootBlock">If 'true', a reboot-telegram will be appended after the update-telegrams.</param>
        /// <param name="useOMTROuterInstr">If 'true', the OMT-router segment-write instruction is used for the update-telegrams.</param>
        public LinkedList<byte[]> getUpdateTelegrams(bool appendRebootBlock, bool useOMTROuterInstr) {
	        LinkedList<byte[]> list = new LinkedList<byte[]>();
	        if (_initialized) {
		        _fs = System.IO.File.OpenRead(_absoluteFirmwareFilename);
		        // The sector number is multiplied by 128 as an int before widening to long. It
		        // starts from 64 or 192, so it cannot overflow.
		        long target = _startsector*128;
		        _targetsector = _startsector;
		        _fs.Seek(target, System.IO.SeekOrigin.Begin);
		        byte OMTROuterSegmentWriteInstr=0x80;
		        if (useOMTROuterInstr)
			        OMTROuterSegmentWriteInstr=0x8d;
		        // Each telegram is 131 bytes: the instruction byte, then the target sector low and
		        // high byte, then 128 data bytes. Read's return value is ignored, so a short file
		        // leaves trailing zeros.
		        for (int i = 0; i < _sectorlength; i++) { 
			        byte[] data=new byte[131];
			        _fs.Read(data, 3, 128);
			        data[0] = OMTROuterSegmentWriteInstr;
			        data[2] = (byte)(_targetsector >> 8);
			        data[1] = (byte)(_targetsector & 0x00ff);
				
			        // This string is built but never written anywhere.
			        string debugMsg = String.Format("Block:{0} src:{1:X08} dst:{2:X08} bytes:{3:X02} {4:X02} {5:X02} {6:X02}...{7:X02} {8:X02} {9:X02}",
					        i, target+i*128, target+i*128, data[0], data[1], data[2], data[3], data[128], data[129], data[130]);
			        _targetsector++;
			        list.AddLast(data);
		        }
		        if (appendRebootBlock) {
			        // A single zero byte ends the sequence as the reboot telegram.
			        byte[] lastTelegram = new byte[1] { 0x00 };
			        list.AddLast(lastTelegram);
		        }
		        _fs.Close();
	        }
	        return list;
        }
    }
}
