using System;
using AlroVo;

namespace EldaTor
{
    /// <summary>
    /// One firmware part of a device, or of a file in the firmware folder: its type, the device
    /// type it is for, its version (major.minor) and, for a font, its code page.
    /// </summary>
    public class FirmwareVersion
    {
        public enum firmwareVersionTypes
        {
            Desktop,
            Font,
            Online,
            Online2,
            Online3,
            Setup,
            BLYMenuCard,
            FirmwareUpdatedSuccessfullyMessage
        }

        public Device.DeviceType _deviceType;
        public firmwareVersionTypes _firmwareVersionType;
        public FWNetworkDeviceType _networkDeviceType;
        public string Path;
        public string Codepage;
        private Version _version = new Version(0, 0);

        public void setFirmwareVersionNumber(byte major, byte minor)
        {
            _version = new Version(major, minor);
        }

        /// <summary>
        /// Two bytes, low byte (minor) first.
        /// </summary>
        public void setFirmwareVersionNumber(byte[] versionNumber)
        {
            setFirmwareVersionNumber(versionNumber[1], versionNumber[0]);
        }

        public void setFirmwareVersionNumber(Version version)
        {
            _version = version;
        }

        public bool isBetterThan(FirmwareVersion other)
        {
            return _version > other._version;
        }

        /// <summary>
        /// The version as the devices show it, e.g. "3.05".
        /// </summary>
        public string galvoniaVersionString()
        {
            return _version.Major + "." + _version.Minor.ToString("00");
        }

        /// <summary>
        /// The font file of a device type for a code page, e.g. "term1.850".
        /// </summary>
        public static string getFontFilename(EldaTor.Codepages codepage, Device.DeviceType deviceType)
        {
            return DeviceHandheld.getFontFilenamePrefix(deviceType) + codepage.ToString().Substring("CODEPAGE_".Length);
        }

        /// <summary>
        /// A code page number stored as 16 bits, low byte first.
        /// </summary>
        public static string codepageBytesToString(byte[] data, int offset)
        {
            return (data[offset] | (data[offset + 1] << 8)).ToString();
        }

        public override string ToString()
        {
            return _deviceType + " " + _firmwareVersionType + " " + galvoniaVersionString() + (Codepage != null ? " codepage " + Codepage : "") + (Path != null ? " " + Path : "");
        }
    }
}
