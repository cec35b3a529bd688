/*
 * Decides which firmware upgrades, downgrades or network updates a network of base stations and
 * routers needs. It compares device types, network versions 1.0 and 1.1, and legacy hardware
 * across the OMB list and the router list. Menu actions and the periodic timer call in here; the
 * methods ask the user through the dialog service and pass the chosen devices to the upgrade
 * executor, which does the work. GetDevices is the filter behind most decisions, and
 * IsLegacyDevice decides when routers are kept on or sent back to 1.0. CheckNetworkStatus also
 * writes each device's upgrade-network status and reports which ones changed.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using EldaTor;
using AlroVo;
using Galvonia.DordaDex.GUI;

namespace Galvonia.DordaDex.GUI
{
    internal sealed class UpgradeManager : IZalmetroTimerUser
    {
        private IDeviceList _routerList;
        private IDeviceList _ombList;
        private IDialogService _dialogService;
        private IUpgradeExecutor _upgradeExecutor;
        /// <summary>
        /// Device versions are compared through Version's == operator, which compares components
        /// rather than instances. A device reporting 1.0 therefore matches net10, but a version
        /// that also has a build number set would not.
        /// </summary>
        readonly Version net10;
        readonly Version net11;

        public UpgradeManager(
            IDeviceList routerList,
            IDeviceList ombList,
            IDialogService dialogService,
            IUpgradeExecutor upgradeExecutor)
        {
            _ombList = ombList;
            _routerList = routerList;
            _dialogService = dialogService;
            _upgradeExecutor = upgradeExecutor;

            net10 = new Version(1, 0);
            net11 = new Version(1, 1);
        }

        public void UpgradeRouters()
        {
            // A legacy device on either list blocks router upgrades outright. Any OMB-list device
            // of any type still on 1.0 turns the request into a network update after confirmation.
            // Otherwise only the selected routers are upgraded, without downgrade.
            if (IsLegacyDeviceOnTheNetwork())
            {
                _dialogService.Show(ResourcesLocalized.upgrade_message_3, ResourcesLocalized.upgrade_window_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (DeviceExists(_ombList.Devices, net10))
            {
                if (_dialogService.Show(ResourcesLocalized.upgrade_message_1, ResourcesLocalized.upgrade_window_title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    NetworkUpdate();
            }
            else
                _upgradeExecutor.UpgradeFirmware(_routerList.SelectedDevices, false);
        }

        public void UpgradeOmbs()
        {
            _upgradeExecutor.UpgradeFirmware(_ombList.SelectedDevices, false);
        }

        private IList<Device> GetOtherDevicesThanOmb1()
        {
            List<Device> list = new List<Device>();
            foreach (Device device in _ombList.Devices)
            {
                if (device.Devicetype != Device.DeviceType.OMB)
                    list.Add(device);
            }

            return list;
        }

        private bool DeviceExists(IEnumerable<Device> devices, Version networkVersion, params Device.DeviceType[] types)
        {
            return GetDevices(devices, networkVersion, types).Count != 0;
        }

        /// <summary>
        /// An empty types array matches every device type, and a null networkVersion matches every
        /// version. A device is kept only when both conditions hold.
        /// </summary>
        private IList<Device> GetDevices(IEnumerable<Device> devices, Version networkVersion, params Device.DeviceType[] types)
        {
            List<Device> list = new List<Device>();
            foreach (var device in devices)
            {
                bool deviceTypeMatch = false;
                if (types.Length == 0)
                    deviceTypeMatch = true;
                else
                    deviceTypeMatch = Array.Exists(types, (type) => { return type == device.Devicetype; });

                if (deviceTypeMatch && (networkVersion == null || device.NetworkVersion == networkVersion))
                    list.Add(device);
            }

            return list;
        }

        public void NetworkUpdate()
        {
            // Plain OMBs still on 1.0 stop a network update. If OMB_2s on 1.0 are also present,
            // the user may choose to upgrade those instead; otherwise an error is shown and
            // nothing runs.
            IList<Device> devices = GetDevices(_ombList.Devices, net10, Device.DeviceType.OMB);
            if (devices.Count != 0)
            {
                IList<Device> omb2Devices = GetDevices(_ombList.Devices, net10, Device.DeviceType.OMB_2);
                if (omb2Devices.Count > 0)
                {
                    if (_dialogService.Show(ResourcesLocalized.upgrade_message_6, ResourcesLocalized.upgrade_window_title, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                    {
                        _upgradeExecutor.UpgradeFirmware(omb2Devices, false);
                    }
                }
                else
                {
                    _dialogService.Show(ResourcesLocalized.upgrade_message_2, ResourcesLocalized.upgrade_window_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                _upgradeExecutor.NetworkUpdate(_ombList, _routerList);
            }            
        }

        internal void DowngradeRouters()
        {
            // With a legacy device present the downgrade runs without asking, because || skips the
            // question. Otherwise the user must confirm it.
            if (IsLegacyDeviceOnTheNetwork()
                || _dialogService.Show(ResourcesLocalized.upgrade_message_7, ResourcesLocalized.upgrade_window_title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                _upgradeExecutor.UpgradeFirmware(_routerList.SelectedDevices, true);
            }
        }

        private bool IsLegacyDevice(DeviceRouter device)
        {
            // A ROUTER counts as legacy only when it is a P1230 and not a Router2, and its OMBType
            // is not consulted. Any other device counts as legacy when its OMB type is OMB1.
            if (device.Devicetype == Device.DeviceType.ROUTER)
                return !device.IsRouter2 && device.IsRouterP1230;
            else if (device.OMBType == DeviceRouter.OMBTypes.OMB1)
                return true;
            return false;
        }

        private bool IsLegacyDeviceOnTheNetwork()
        {
            return IsLegacyRouterOnTheNetwork() || IsLegacyOmbOnTheNetwork();
        }

        private bool IsLegacyOmbOnTheNetwork()
        {
            // Every entry in both lists must be a DeviceRouter, or the cast in the foreach throws.
            // The first legacy device found ends the search.
            foreach (DeviceRouter device in _ombList.Devices)
            {
                if (IsLegacyDevice(device))
                    return true;
            }
            return false;
        }

        private bool IsLegacyRouterOnTheNetwork()
        {
            foreach (DeviceRouter device in _routerList.Devices)
            {
                if (IsLegacyDevice(device))
                    return true;
            }
            return false;
        }

        public IList<Device> CheckNetworkStatus()
        {
            // Each device's status is reset to normal and then recomputed. Only devices whose
            // status differs from before are returned, so an unchanged network yields an empty
            // list.
            List<Device> changedDevices = new List<Device>();
            
            foreach (Device d in _ombList.Devices)
            {
                DeviceRouter device = (DeviceRouter)d;
                Device.StatiUpgradeNetwork oldState = device.UpgradeNetworkStatus;
                device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.normal;

                // Only OMB-list devices in normal status get a recommendation, and a plain OMB is
                // always flagged for replacement. An OMB_2 on 1.0 is marked upgrade-required only
                // when no router is on 1.0, some router is on 1.1 and no legacy OMB exists. In
                // every other case it is marked upgrade-recommended.
                if (device.Status == Device.Stati.normal)
                {
                    if (device.Devicetype == Device.DeviceType.OMB)
                        {
                            device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.device_replace_recomended;
                        }
                    else 
                        if (device.Devicetype == Device.DeviceType.OMB_2 && device.NetworkVersion == net10)
                        {
                            if (GetDevices(_routerList.Devices, net10, Device.DeviceType.ROUTER).Count > 0)
                                device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.upgrade_net11_recomended;
                            else
                            {
                                //If there is a net11 router we need to upgrade as soon as possible to net11
                                if (GetDevices(_routerList.Devices, net11, Device.DeviceType.ROUTER).Count > 0)
                                {
                                    if (IsLegacyOmbOnTheNetwork())
                                        device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.upgrade_net11_recomended;
                                    else
                                        device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.upgrade_net11_required;
                                }
                                else
                                    device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.upgrade_net11_recomended;
                            }
                        }
                }

                if (oldState != device.UpgradeNetworkStatus)
                    changedDevices.Add(device);
            }

            foreach (Device d in _routerList.Devices)
            {
                DeviceRouter device = (DeviceRouter)d;
                Device.StatiUpgradeNetwork oldState = device.UpgradeNetworkStatus;
                device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.normal;

                // Only ROUTER-type entries are judged. One on 1.1 with a legacy device anywhere is
                // marked for downgrade, and one on 1.0 with no legacy device is marked for
                // upgrade; every other entry stays normal.
                if (device.Devicetype == Device.DeviceType.ROUTER)
                {
                    if (device.NetworkVersion == net11 && IsLegacyDeviceOnTheNetwork()) //Net is net11 and there is a legacy device
                        device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.downgrade_net10_recomended;
                    else if (device.NetworkVersion == net10 && !IsLegacyDeviceOnTheNetwork()) //Net means networkType is 1.0 and the net does NOT conatin any legacy devices any more
                        device.UpgradeNetworkStatus = Device.StatiUpgradeNetwork.upgrade_net11_recomended;
                }

                if (oldState != device.UpgradeNetworkStatus)
                    changedDevices.Add(device);
            }

            return changedDevices;
        }

        internal void CheckNetwork(bool showNotActionRequired)
        {
            // None means no question was shown, and only that case can lead to the no-action
            // message.
            DialogResult result = DialogResult.None;

            // The first branch that matches decides: routers on 1.0 are checked before routers on
            // 1.1, and an OMB_2 on 1.0 is reported alone only when neither exists. With a router
            // on 1.0, a legacy OMB and no OMB_2 on 1.0, no question is asked.
            if (DeviceExists(_routerList.Devices, net10, Device.DeviceType.ROUTER))
            {
                if (!IsLegacyOmbOnTheNetwork() || DeviceExists(_ombList.Devices, net10, Device.DeviceType.OMB_2))
                    result = _dialogService.Show(ResourcesLocalized.upgrade_message_9, ResourcesLocalized.upgrade_window_title,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                /* else stop here. This network can not be repaired.*/
            }
            else if (DeviceExists(_routerList.Devices, net11, Device.DeviceType.ROUTER))
            {
                if (DeviceExists(_ombList.Devices, net10, Device.DeviceType.OMB_2) || IsLegacyOmbOnTheNetwork())
                {
                    result = _dialogService.Show(ResourcesLocalized.upgrade_message_8, ResourcesLocalized.upgrade_window_title,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                }
                /* else stop here. There are no incompatible OMBs on the network */
            }
            else if (DeviceExists(_ombList.Devices, net10, Device.DeviceType.OMB_2))
            {
                result = _dialogService.Show(ResourcesLocalized.upgrade_message_9, ResourcesLocalized.upgrade_window_title,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error);
            }

            // Answering No leaves result at No, so neither the repair nor the no-action message
            // follows.
            if (result == DialogResult.Yes)
                AutoRepair();
            else if (result == DialogResult.None && showNotActionRequired)
                _dialogService.Show(ResourcesLocalized.upgrade_message_13, ResourcesLocalized.upgrade_window_title,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private bool AreAllDevicesNet11()
        {
            foreach (Device device in _ombList.Devices)
            {
                if (device.NetworkVersion == net10)
                {
                    return false;
                }
            }
            foreach (Device device in _routerList.Devices)
            {
                if (device.Devicetype == Device.DeviceType.ROUTER && device.NetworkVersion == net10)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adjust the network.
        /// 
        /// 1) Upgrade all OMB_2s that are still on network version 1.0
        /// 2.1) If there are legacy devices: Downgrade all ROUTERs on network version 1.1
        /// 2.2) else Upgrade all ROUTERs on network version 1.0
        /// </summary>
        internal void AutoRepair()
        {
            // UpgradeFirmware is called even when this list is empty, and each call runs the
            // executor's own checks on the devices it is given.
            IList<Device> omb2Devices = GetDevices(_ombList.Devices, net10, Device.DeviceType.OMB_2);

            _upgradeExecutor.UpgradeFirmware(omb2Devices, false);

            IList<Device> routerDevices;
            // Legacy devices are checked on the current lists after the OMB_2 upgrade has been
            // started. If any are present, routers on 1.1 get the downgrade; otherwise routers on
            // 1.0 are upgraded without downgrade.
            if (this.IsLegacyDeviceOnTheNetwork())
            {
                routerDevices = GetDevices(_routerList.Devices, net11, Device.DeviceType.ROUTER);
                _upgradeExecutor.UpgradeFirmware(routerDevices, true);//Downgrade netRouters automatically
            }
            else
            {
                routerDevices = GetDevices(_routerList.Devices, net10, Device.DeviceType.ROUTER);
                _upgradeExecutor.UpgradeFirmware(routerDevices, false);
            }
        }

        internal void DowngradeOmbs()
        {
            IList<Device> selectedDevices = _ombList.SelectedDevices;

            // Only selected OMB_2s on 1.1 qualify, and any router on 1.1 forbids the downgrade. A
            // router on 1.0, or the first qualifying device being an RS232 device, allows it after
            // confirmation. If neither holds, nothing happens and no message is shown.
            IList<Device> devices = GetDevices(selectedDevices, net11, Device.DeviceType.OMB_2);
            if (devices.Count != 0)
            {
                if (DeviceExists(_routerList.Devices, net11, Device.DeviceType.ROUTER))
                {
                    _dialogService.Show(ResourcesLocalized.upgrade_message_5, ResourcesLocalized.upgrade_window_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (DeviceExists(_routerList.Devices, net10, Device.DeviceType.ROUTER) || this.IsOmbRS232(devices[0]))
                {
                    if (_dialogService.Show(ResourcesLocalized.upgrade_message_4, ResourcesLocalized.upgrade_window_title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        _upgradeExecutor.UpgradeFirmware(devices, true);
                    }
                }
            }
        }

        private bool IsOmbRS232(Device device)
        {
            // Devices that are not DeviceRouter instances count as not RS232.
            DeviceRouter d = device as DeviceRouter;
            if (d != null)
                return d.IsRs232Device;

            return false;
        }

        /// <summary>
        /// A log-identificator for identifying messages, which were emitted
        /// from this instance.
        /// </summary>
        public string LogId
        {
            get
            {
                return this.GetType().FullName;
            }
        }

        /// <summary>
        /// Called whenever the timer elapses.
        /// </summary>
        public void ZalmetroTimerElapsed(int callbackArg)
        {       
            // Timer checks pass false, so a network that needs no action produces no dialog; only
            // a repairable one prompts the user.
            CheckNetwork(false);
        }
    }
}
