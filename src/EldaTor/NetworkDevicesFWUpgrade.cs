using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AlroVo;
using AlroVo.LegacyFileFormats;

namespace EldaTor
{
    /// <summary>
    /// Firmware upgrades of network devices (OMB, router, OMT), one device after the other: the
    /// flash telegrams of the device's firmware file go out block by block (UpgradeNetworkDevice).
    /// The RS232 device is upgraded last, as its reboot ends the connection; it reboots through the
    /// telegram appended to its blocks, the others when their upgrade has finished. A Columbus router
    /// is flashed through its board's ROM loader instead (UpgradeColumbus).
    /// </summary>
    internal static class NetworkDevicesFWUpgrade
    {
        private static readonly Queue<DeviceRouter> _waiting = new Queue<DeviceRouter>();
        private static object _running;     // the UpgradeNetworkDevice, or the Columbus router being flashed
        private static bool _networkUpgrade;

        public static bool UpgradesRunning
        {
            get { lock (_waiting) return _running != null || _waiting.Count > 0; }
        }

        public static void StartDeviceUpgrade(DeviceRouter device)
        {
            lock (_waiting)
                _waiting.Enqueue(device);
            StartNext();
        }

        /// <summary>
        /// Upgrades every network device whose available firmware is newer than its own, the
        /// RS232 device last; NetworkUpdateFinishedEvent follows the last one.
        /// </summary>
        public static void StartNetworkUpgrade(bool omNetDowngrade)
        {
            List<DeviceRouter> devices = new List<DeviceRouter>(EldaTor.Rs485Devices);
            if (EldaTor.Rs232Device != null)
                devices.Add(EldaTor.Rs232Device);
            lock (_waiting)
            {
                _networkUpgrade = true;
                foreach (DeviceRouter device in devices.Where(d => NeedsUpgrade(d)))
                {
                    device.OMNetDowngrade = omNetDowngrade;
                    _waiting.Enqueue(device);
                }
            }
            StartNext();
        }

        internal static bool NeedsUpgrade(DeviceRouter device)
        {
            return device.CanUpdateFirmware && device.FWFileExists && device.AvailableFirmwareVersion > device.DeviceVersion;
        }

        /// <summary>
        /// The flash telegrams for the device: the builder that fits its type and firmware file.
        /// </summary>
        internal static List<byte[]> GetBlocks(DeviceRouter device)
        {
            string path = device.GetAbsoulteFirmwarePathname(device.OMNetDowngrade);
            bool reboot = device.Equals(EldaTor.Rs232Device);
            switch (device.Devicetype)
            {
                case Device.DeviceType.OMB_2:
                    return Omb2Update.getWriteFlashTelegrams(path, reboot).ToList();
                case Device.DeviceType.OMB_3:
                    return Omb3Update.getWriteFlashTelegrams(path, reboot).ToList();
                case Device.DeviceType.ROUTER:
                    if (device.IsRouter2)
                        return Omr2Update.getWriteFlashTelegrams(path, reboot).ToList();
                    return new FileFormatROUTERVER(path, DeviceType.ROUTER).getUpdateTelegrams(reboot, false).ToList();
                case Device.DeviceType.OMT:
                    return new FileFormatROUTERVER(path, DeviceType.OMT).getUpdateTelegrams(reboot, true).ToList();
                default:
                    return new FileFormatROUTERVER(path, DeviceType.OMB).getUpdateTelegrams(reboot, false).ToList();
            }
        }

        private static void StartNext()
        {
            DeviceRouter device;
            bool finished = false;
            lock (_waiting)
            {
                if (_running != null)
                    return;
                if (_waiting.Count == 0)
                {
                    finished = _networkUpgrade;
                    _networkUpgrade = false;
                    device = null;
                }
                else
                    device = _waiting.Dequeue();
            }
            if (finished)
                LibManager.EldaTorInstance.fireNetworkUpdateFinishedEvent();
            if (device == null)
                return;

            ZalmetroLog.WriteLine("NetworkDevicesFWUpgrade: upgrading " + device.Serialnumber);
            UpgradeNetworkDevice upgrade = null;
            string path = null;
            StreamReader hexFile = null;
            try
            {
                if (device.IsColumbus)
                    hexFile = new StreamReader(path = device.GetAbsoulteFirmwarePathname(device.OMNetDowngrade));
                else
                    upgrade = new UpgradeNetworkDevice(device, GetBlocks(device));
            }
            catch (System.Exception ex)
            {
                ZalmetroLog.WriteLine("NetworkDevicesFWUpgrade: " + device.Serialnumber + " " + ex.Message);
                LibManager.EldaTorInstance.SendCannotUpdateReason(device, CannotUpdateReason.FWFileNotFound, ex);
                StartNext();
                return;
            }
            if (hexFile != null)
            {
                lock (_waiting)
                    _running = device;
                device.Status = Device.Stati.FW_updating;
                new Thread(() => UpgradeColumbus(device, path, hexFile)) { IsBackground = true, Name = "Columbus upgrade" }.Start();
                return;
            }
            upgrade.UpgradeFinished += Upgrade_Finished;
            lock (_waiting)
                _running = upgrade;
            device.Status = Device.Stati.FW_updating;
            upgrade.StartFWUpgrade();
        }

        /// <summary>
        /// The board's ROM loader is flashed with the Intel HEX file through the router's ColumbusDriver, which
        /// resets the board itself. Where the program's own link is the board's port, the link is dropped meanwhile
        /// and built again, as around the rescue tool.
        /// </summary>
        private static void UpgradeColumbus(DeviceRouter device, string path, StreamReader hexFile)
        {
            string port = device.ColumbusType == Columbus.ColumbusType.C300 ? Columbus.Constants._constCOM300 : Columbus.Constants._constCOM700;
            bool ownPort = port == LibManager.EldaTorInstance.ComPort;
            if (ownPort)
                LibManager.EldaTorInstance.disconnectFromOmanNetwork(false);
            try
            {
                using (hexFile)
                    device.ColumbusDriver.UpgradeColumbus(hexFile, (percent, stage) => device.Progress = percent);
                device.AFirmwareFileUploaded();
                device.Version = "0.00";
            }
            catch (System.Exception ex)
            {
                ZalmetroLog.WriteLine("NetworkDevicesFWUpgrade: " + device.Serialnumber + " " + ex.Message);
                LibManager.EldaTorInstance.FireUploadFileFailedEvent(device, path, ex.Message);
            }
            device.Progress = 0;
            device.Status = Device.Stati.normal;
            LibManager.EldaTorInstance.fireDeviceUpdatedEvent(device);
            if (ownPort)
                LibManager.EldaTorInstance.ConnectToGalvoniaNetwork();
            Upgrade_Finished(device, null);
        }

        private static void Upgrade_Finished(object sender, EldaTorActionEventArgs e)
        {
            lock (_waiting)
                _running = null;
            StartNext();
        }
    }
}
