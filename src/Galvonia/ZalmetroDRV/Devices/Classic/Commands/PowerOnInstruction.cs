using System;
using System.Linq;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic.Commands
{
    /// <summary>
    /// Represents the payload of a OMT
    /// device startup (power on) telegram.
    /// </summary>
    class PowerOnInstruction
    {
        /// <summary>
        /// Options of the device. These are mostly
        /// received from the GALVONIA Hardwarebase at power on time.
        /// </summary>
        public IDeviceOptions DeviceOptions;

        /// <summary>
        /// Gets the type of device now connected.
        /// </summary>
        public GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType DeviceType;

        /// <summary>
        /// Gets version of device from telegram.
        /// </summary>
        public Version Version;

        /// <summary>
        /// Information about a file count and checksum.
        /// </summary>
        internal class FileInfo
        {
            public UInt16 checksum;
            public int count;
        }

        /// <summary>
        /// Information about static selecion files.
        /// </summary>
        public FileInfo StaticSelectionFiles;

        /// <summary>
        /// Information about static macro files.
        /// </summary>

        public FileInfo StaticMacroFiles;

        /// <summary>
        /// Information about otherfiles.
        /// </summary>
        public FileInfo OtherFiles;

        /// <summary>
        /// A sum of all free disk bytes from all drives
        /// </summary>
        public UInt32 DiskFree;

        /// <summary>
        /// The sum of all disk bytes from all drives
        /// </summary>

        public UInt32 DiskSize;

        /// <summary>
        /// Number of events indicating hardwareoption change.
        /// </summary>
        public uint? HardwareOptionChangeCount = null;

        /// <summary>
        /// Number of events indicating bluetooth link list change.
        /// </summary>
        public uint? BluetoothLinkListChangeCount = null;

        /// <summary>
        /// Device sends power on even if reset to emulate scanner data
        /// </summary>
        internal bool IsEmulation;


        /// <summary>
        /// Initializes a new instance of the PowerOnInstruction class.
        /// </summary>
        public PowerOnInstruction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PowerOnInstruction class.
        /// </summary>
        /// <param name="tel"></param>
        public PowerOnInstruction(ITelegramType0 tel)
        {
            Parse(tel);
        }


        /// <summary>
        /// Fills the fields of the class from the data of a POWERON_INSTR telegram.
        /// </summary>
        public void Parse(ITelegramType0 tel)
        {
            int length = tel.TelegramData.Length;
            byte[] values = tel.TelegramData;

            // Fill online options..
            Reset();
            // Bytes 0 and 1 are the major and minor version. With fewer than 3 bytes, the reads
            // below throw IndexOutOfRangeException.
            this.Version = new System.Version(values[0], values[1]);
            this.DeviceOptions = new DeviceOptionsImpl(tel);

           
            if (values.Length >= 22)
            {
                // Byte 20 bit 0x20 marks emulation. The guard asks for 22 bytes although only
                // index 20 is read.
                this.IsEmulation = GALVONIA.ZalmetroDRV.Utils.ByteUtils.GetFlag(values[20], 0x20);
            }


            // The version and options are already set when this throws, so the instance is left
            // partly filled.
            if (values[1] == 0xFF || (values[2] & 0xE0) == 0xE0) // unsupported device version/model
            {
                throw new System.Exception("Unsupported PowerOn data passed to PowerOnInstruction.Parse");
            }

            this.DeviceType = (GALVONIADeviceType)(values[2] & 0xE0);
            
            // Bytes 3 to 8 hold two (checksum, count) pairs, each read as a little-endian UInt16
            // on the usual x86 platforms plus one count byte.
            if (length >= 9)
            {

                StaticSelectionFiles = new FileInfo();
                StaticSelectionFiles.checksum = BitConverter.ToUInt16(values, 3);
                StaticSelectionFiles.count = values[5];


                StaticMacroFiles = new FileInfo();
                StaticMacroFiles.checksum = BitConverter.ToUInt16(values, 6);
                StaticMacroFiles.count = values[8];
            }


            // Bytes 9 to 11 hold the third pair. Bytes 12 to 15 and 16 to 19 hold the disk free
            // and disk size values.
            if (length >= 20)
            {
                OtherFiles = new FileInfo();
                OtherFiles.checksum = BitConverter.ToUInt16(values, 9);
                OtherFiles.count = values[11];

                DiskFree = BitConverter.ToUInt32(values, 12);
                DiskSize = BitConverter.ToUInt32(values, 16);
            }

            if (length >= 24)
            {
                // Only the low 6 bits count, so the values lie in the range 0 to 63.
                HardwareOptionChangeCount = (uint)(values[22] & 0x3F);
                BluetoothLinkListChangeCount = (uint)(values[23] & 0x3F);
            }
        }

        /// <summary>
        /// Resets the state of this instance.
        /// </summary>
        public void Reset()
        {
            Version = null;
            DeviceOptions = null;
            // LEO stands in as the type until Parse sets it.
            DeviceType = GALVONIADeviceType.LEO;
            StaticSelectionFiles = null;
            StaticMacroFiles = null;
            OtherFiles = null;
            DiskFree = DiskSize = 0;
            HardwareOptionChangeCount = BluetoothLinkListChangeCount = null;
        }
    }
}
