using System;
using GALVONIA.ZalmetroDRV.Devices.Hermes;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    /// <summary>
    /// The power-on event of a Hermes device (DEVICE service, address 0). Its data:
    /// [0] 0x01 POWER_ON, [1] device type (HermesDeviceType), [2] version major, [3] version minor,
    /// [4] hardware options, [5] reserved options, [6] connection type (0 radio, 1 IP),
    /// [7..10] session id; a Sol adds [11] status flags (bit 0 last firmware update failed,
    /// bit 1 scripting running), [12..15] resource checksum, [16..19] data checksum,
    /// [20..23] session time. Numbers are little-endian.
    /// </summary>
    internal class DeviceEVENTPowerOn
    {
        public HermesDeviceType DeviceType;
        public Version Version;
        public int SessionID;

        internal virtual void Parse(ICommandBlock block)
        {
            DataPackageView data = block.CommandData;
            DeviceType = (HermesDeviceType)data[1];
            Version = new Version(data[2], data[3]);
            SessionID = (int)CommandBlock.GetUInt(data, 7);
        }
    }

    internal class DeviceEVENTSolPowerOn : DeviceEVENTPowerOn
    {
        public SolDevice.HardwareOptions HardwareOptions;
        public SolDevice.Reserved0 Reserved0Options;
        public HermesManager.ConnectionType ConnectionType;
        public bool FirmwareUpgradeFailed;
        public bool ScriptingRunning;
        public int ResourceChecksum;
        public int DataChecksum;
        public uint SessionTime;

        internal override void Parse(ICommandBlock block)
        {
            base.Parse(block);
            DataPackageView data = block.CommandData;
            HardwareOptions = (SolDevice.HardwareOptions)data[4];
            Reserved0Options = (SolDevice.Reserved0)data[5];
            ConnectionType = (HermesManager.ConnectionType)data[6];
            FirmwareUpgradeFailed = (data[11] & 0x01) != 0;
            ScriptingRunning = (data[11] & 0x02) != 0;
            ResourceChecksum = (int)CommandBlock.GetUInt(data, 12);
            DataChecksum = (int)CommandBlock.GetUInt(data, 16);
            SessionTime = CommandBlock.GetUInt(data, 20);
        }
    }

    internal static class DeviceEVENTPowerOnFactory
    {
        /// <summary>
        /// The event object for the device type in the block; Parse fills it.
        /// </summary>
        internal static DeviceEVENTPowerOn BuildPWOnData(ICommandBlock block)
        {
            if ((HermesDeviceType)block.CommandData[1] == HermesDeviceType.SOL)
                return new DeviceEVENTSolPowerOn();
            return new DeviceEVENTPowerOn();
        }
    }
}
