/*
 * Runs firmware upgrades and network updates through the shared EldaTor instance and mirrors their
 * progress in the main form. The public methods first check firmware files and update modes, and
 * show a dialog and stop if a check fails. When work does start, they disable the form's controls,
 * subscribe to the matching completion event, start the library call and start progress rows. Both
 * completion handlers lead into StopProgress, which runs on the UI thread, stops progress and
 * re-enables the controls.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using EldaTor;
using Galvonia.DordaDex.GUI;

namespace Galvonia.DordaDex.GUI
{
    internal class UpgradeExecutor : IUpgradeExecutor
    {
        private DordaDex _mainForm;
        private IDialogService _dialogService;

        public UpgradeExecutor(DordaDex mainForm, IDialogService dialogService)
        {
            _mainForm = mainForm;
            _dialogService = dialogService;
        }

        public void NetworkUpdate(IDeviceList ombList, IDeviceList routerList)
        {
            Device missingDevice = null;

            // A device returned here is reported with the file-not-found message, while null lets
            // the update go ahead.
            if ((missingDevice = EldaTor.LibManager.EldaTorInstance.CheckNetworkupdate()) != null)
            {
                _dialogService.Show(
                    String.Format(ResourcesLocalized.fwfile_notfound, missingDevice.Serialnumber)
                    + Environment.NewLine + ResourcesLocalized.firmwarepath_not_found);
            }
            else
            {
                bool canUpdate;
                var updateableOmbs = GetUpdateableItems(ombList.Devices, out canUpdate);

                if (canUpdate)
                {
                    _mainForm.CheckEnableDisableItems(false);
                    // The handler is attached before NetworkUpdate is called, so a completion
                    // raised during the call still reaches it.
                    EldaTor.LibManager.EldaTorInstance.NetworkUpdateFinishedEvent += new EldaTor.EldaTor.NetworkUpdateFinished(eldaTor_NetworkUpdateFinishedEvent);
                    EldaTor.LibManager.EldaTorInstance.NetworkUpdate();
                    foreach (Device device in updateableOmbs)
                    {
                        _mainForm.LvOMBs.StartProgress(device);
                    }

                    // Every entry in the router list gets a progress row; only the OMB list is
                    // filtered.
                    foreach (Device device in routerList.Devices)
                    {
                        _mainForm.LvOMRsOMTs.StartProgress(device);
                    }
                }
            }
        }

        public void UpgradeFirmware(IList<Device> devices, bool omNetDowngrade)
        {
            Device missingDevice = null;
            Device incompatibleDevice = null;

            // The scan stops at the first device that either lacks its firmware file or is not in
            // Allowed update mode, and the file check comes first. With omNetDowngrade true
            // FWFileExists is checked, otherwise OMNet11FWFileExists. Every entry must be a
            // DeviceRouter, or the cast in the foreach throws.
            foreach (DeviceRouter device in devices)
            {
                if (!(omNetDowngrade ? device.FWFileExists : device.OMNet11FWFileExists))
                {
                    missingDevice = device;
                    break;
                }
                if (device.UpdateMode != Device.UpdateModes.Allowed)
                {
                    incompatibleDevice = device;
                    break;
                }
            }

            if (missingDevice != null)
            {
                _dialogService.Show(
                    String.Format(ResourcesLocalized.fwfile_notfound, missingDevice.Serialnumber)
                    + Environment.NewLine + ResourcesLocalized.firmwarepath_not_found);
            }
            else if (incompatibleDevice != null)
            {
                _dialogService.Show(
                    String.Format(ResourcesLocalized.fwfile_notfound, incompatibleDevice.Serialnumber)
                    + Environment.NewLine
                    + String.Format(ResourcesLocalized.omb2_not_compatible, incompatibleDevice.Serialnumber));
            }
            else
            {
                _mainForm.CheckEnableDisableItems(false);
                EldaTor.LibManager.EldaTorInstance.DeviceUpdatedEvent += new EldaTor.EldaTor.DeviceUpdated(eldaTor_DeviceUpgradeFinished);
                EldaTor.LibManager.EldaTorInstance.StartRouterDeviceUpgrade(new List<Device>(devices), omNetDowngrade);                        
                // Progress starts in each device's row: base stations in their list, routers and OMTs in theirs.
                foreach (var device in devices)
                    (device.Category == Device.DeviceCategories.ombs ? (ListViewBase)_mainForm.LvOMBs : _mainForm.LvOMRsOMTs).StartProgress(device);
            }
        }

        private void eldaTor_NetworkUpdateFinishedEvent(object sender, EventArgs e)
        {
            StopProgress(null);
        }

        private void eldaTor_DeviceUpgradeFinished(object sender, DeviceEventArgs e)
        {
            StopProgress(e.device);
        }

        /// <summary>
        /// Completion events may arrive off the UI thread, so the call is re-posted through
        /// BeginInvoke and handled there. A null device stops every progress row, which is the case
        /// after a network update.
        /// </summary>
        private void StopProgress(Device device)
        {            
            if (_mainForm.InvokeRequired)
                _mainForm.BeginInvoke(new Action<Device>(StopProgress), device);
            else
            {
                if (device != null)
                    _mainForm.StopProgress(device);
                else
                    _mainForm.StopProgress();

                EldaTor.LibManager.EldaTorInstance.DeviceUpdatedEvent -= new EldaTor.EldaTor.DeviceUpdated(eldaTor_DeviceUpgradeFinished);
                _mainForm.CheckEnableDisableItems(true);
            }
        }

        internal IList<Device> GetUpdateableItems(IList<Device> devices, out bool canUpdate)
        {
            // An empty list is returned unchanged with canUpdate true. Any device not in Allowed
            // mode is dropped. Only an OMB_2 among the dropped devices clears canUpdate and is
            // named in the question; other types are dropped without notice.
            canUpdate = true;
            if (devices.Count == 0)
                return devices;

            List<Device> allowed = new List<Device>();
            StringBuilder incompatibleItems = new StringBuilder();

            foreach (Device d in devices)
            {
                if (d.UpdateMode == Device.UpdateModes.Allowed)
                    allowed.Add(d);
                else if (d.Devicetype == Device.DeviceType.OMB_2)
                {
                    canUpdate = false;
                    incompatibleItems.Append("," + d.Serialnumber.ToString());
                }
            }

            // If nothing is allowed, a message is shown and the empty list is returned, with
            // canUpdate left as the loop set it.
            if (allowed.Count == 0)
            {
                _dialogService.Show(ResourcesLocalized.no_compatible_routers);
            }
            else
            {
                // Substring(1) removes the leading comma: serials 12 and 34 build ",12,34" and are
                // shown as "12,34". Answering Yes sets canUpdate back to true, so the allowed
                // devices go ahead.
                if (!canUpdate)
                    canUpdate = (_dialogService.Show(string.Format(ResourcesLocalized.omb2_not_compatible, incompatibleItems.ToString().Substring(1)) + Environment.NewLine + ResourcesLocalized.update_without_omb2_continue, ResourcesLocalized.confirmation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
            }

            return allowed;
        }
    }
}
