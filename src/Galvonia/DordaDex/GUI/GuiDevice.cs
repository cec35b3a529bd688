/*
 * Abstract base for GUI entries that wrap an EldaTor.Device. Every display property reads through
 * _device, so it must be set before any of them is used; otherwise they throw a
 * NullReferenceException. Version strings combine the device and network versions, except for
 * handhelds. Status text maps the device's Status to a localized string and adds update counters
 * or network-upgrade hints. Reading AvailableVersion for a Hermes device blocks until
 * HermesFWVersion reports it is initialized.
 */
using System;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    public abstract class GuiDevice
    {
        /// <summary>
        /// Backing field for _device; every assignment goes through the logging setter.
        /// </summary>
        EldaTor.Device __device = null;
        public EldaTor.Device _device
        {
            get { return this.__device; }
            set
            {
                // Logs each assignment, including null, together with the serial number and
                // NrOfDevice.
                AlroVo.ZalmetroLog.WriteLine("Set GuiDevice: " + ((value == null) ? "value=null!" : value.Serialnumber + " NrDevice " + value.NrOfDevice));
                this.__device = value;
            }
        }

        /// <summary>
        /// This and the next two properties forward directly to the wrapped device.
        /// </summary>
        public EldaTor.Device.DeviceCategories Category
        {
            get { return _device.Category; }
        }

        public int Serialnumber
        {
            get { return _device.Serialnumber; }
        }

        public int Progress
        {
            get { return _device.Progress; }
        }

        public string AvailableVersion
        {
            get
            {
                // for Hermes Network-/CPU-Version is not yet initialized, wait until is is initialized
                if (_device is DeviceHermes)
                {
                
                // Polls every 100 ms and has no timeout, so the getter returns only once the flag
                // is set. DoEvents keeps the UI processing messages in the meantime, which means
                // other event handlers can run during this wait.
                while (!HermesFWVersion.HermesFWVersionIsInitialized)
                {
                    AlroVo.ZalmetroLog.WriteLine("Hermes available version not yet initialized -> wait 100ms!");
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }

                }

                // Produces "deviceVersion / networkVersion", for example "2.1 / 5".
                string version = " / " + _device.AvailableNetworkVersion.ToString();

                // Handhelds show only the device version, without the network part.
                if(_device is DeviceHandheld)
                {
                    version = string.Empty;
                }
                
                return _device.AvailableVersion + version;
            }
        }

        public string Version
        {
            get
            {
                string version = " / " + _device.NetworkVersion.ToString();

                if (_device is DeviceHandheld)
                {
                    version = string.Empty;
                }

                return _device.Version + version;
            }
        }

        public string StatusAsText
        {
            get
            {
                return GetStatusAsText(this._device);
            }
        }

        public static string GetStatusAsText(EldaTor.Device device)
        {
            // Any status that has no case below is shown as its raw enum name between question
            // marks.
            string result = "?" + device.Status.ToString() + "?";
            string remaining = "";
            // updates_remaining is formatted with (total - pending + 1) and (total - 1). For
            // example, with 4 updates in total and 3 pending, the arguments are 2 and 3. Only the
            // updating cases append this text.
            if (device.FirwareUpgradesPending > 0)
            {
                remaining = " (" + String.Format(ResourcesLocalized.updates_remaining,
                    (device.TotalNrFirmwareUpdates - device.FirwareUpgradesPending + 1),
                    device.TotalNrFirmwareUpdates - 1) + ")";
            }
            switch (device.Status)
            {
                case EldaTor.Device.Stati.booting:
                    result = ResourcesLocalized.booting;
                    break;
                case EldaTor.Device.Stati.online_updating:
                    result = ResourcesLocalized.updating_online + remaining;
                    break;
                case EldaTor.Device.Stati.online2_updating:
                    result = ResourcesLocalized.updating_online2 + remaining;
                    break;
                case EldaTor.Device.Stati.online3_updating:
                    result = ResourcesLocalized.updating_online3 + remaining;
                    break;
                case EldaTor.Device.Stati.desktop_updating:
                    result = ResourcesLocalized.desktop_updating + remaining;
                    break;
                case EldaTor.Device.Stati.license_updating:
                    result = ResourcesLocalized.license_updating + remaining;
                    break;
                case EldaTor.Device.Stati.fonts_updating:
                    result = ResourcesLocalized.fonts_updating + remaining;
                    break;
                case EldaTor.Device.Stati.rangechecking:
                    result = ResourcesLocalized.rangechecking;
                    break;
                case EldaTor.Device.Stati.waiting_for_firmware_update:
                    result = ResourcesLocalized.waiting_for_firmware;
                    break;
                case EldaTor.Device.Stati.normal:
                    result = ResourcesLocalized.normal;
                    // A failed Hermes firmware upgrade takes precedence; the network-upgrade hints
                    // are not shown in that case.
                    if (device is EldaTor.DeviceHermes && ((EldaTor.DeviceHermes)device).FirmwareUpgradeFailed)
                    {
                        result = result + " " + ResourcesLocalized.sol_fw_upgrade_failed;
                    }
                    else
                    {
                        // Appends the network-upgrade advice in parentheses; an upgrade status
                        // with no case adds nothing.
                        switch (device.UpgradeNetworkStatus)
                        {
                            case EldaTor.Device.StatiUpgradeNetwork.device_replace_recomended:
                                result = result + " (" + ResourcesLocalized.upgrade_message_12 + ")";
                                break;
                            case EldaTor.Device.StatiUpgradeNetwork.downgrade_net10_recomended:
                                result = result + " (" + ResourcesLocalized.upgrade_message_11 + ")";
                                break;
                            case EldaTor.Device.StatiUpgradeNetwork.upgrade_net11_recomended:
                                result = result + " (" + ResourcesLocalized.upgrade_message_10 + ")";
                                break;
                            case EldaTor.Device.StatiUpgradeNetwork.upgrade_net11_required:
                                result = result + " (" + ResourcesLocalized.upgrade_message_14 + ")";
                                break;
                            case EldaTor.Device.StatiUpgradeNetwork.normal:
                                // A handheld in normal state is marked "(cradle)" when connected
                                // via IP and "(radio)" otherwise.
                                if (device is EldaTor.DeviceHandheld)
                                    result += (device.isConnectedViaIP() ? " (cradle)" : " (radio)");
                                break;

                        }
                    }

                    break;
                case EldaTor.Device.Stati.rfchannelnumber_updating:
                    result = ResourcesLocalized.rfchannelnumber_updating;
                    break;
                case EldaTor.Device.Stati.logfile_downloading:
                    // Appends the device's StatusAdditionalInfo after a space, as the compressing
                    // case below also does.
                    result = ResourcesLocalized.logfile_downloading + " " + device.StatusAdditionalInfo;
                    break;
                case EldaTor.Device.Stati.logfile_compressing:
                    result = ResourcesLocalized.logfile_compressing + " " + device.StatusAdditionalInfo;
                    break;
                case EldaTor.Device.Stati.setting_log_filter:
                    result = ResourcesLocalized.setting_log_filter;
                    break;
                case EldaTor.Device.Stati.FW_updating:
                    result = ResourcesLocalized.firmware_updating;
                    break;
                case EldaTor.Device.Stati.requesting_status:
                    result = ResourcesLocalized.requesting_status;
                    break;
                case EldaTor.Device.Stati.requesting_hermessetup:
                    result = ResourcesLocalized.requesting_hermessetup;
                    break;
                case EldaTor.Device.Stati.versionnumber_updating:
                    result = ResourcesLocalized.versionnumber_updating;
                    break;
                case EldaTor.Device.Stati.ombtype_updating:
                    result = ResourcesLocalized.ombtype_updating;
                    break;
                case EldaTor.Device.Stati.omb2type_updating:
                    result = ResourcesLocalized.omb2type_updating;
                    break;
                case EldaTor.Device.Stati.uninitialized:
                    result = ResourcesLocalized.uninitialized;
                    break;
                case EldaTor.Device.Stati.writing_hermessetup:
                    result = ResourcesLocalized.writing_hermessetup;
                    break;
                case EldaTor.Device.Stati.file_upload:
                    result = ResourcesLocalized.file_upload;
                    break;
                case EldaTor.Device.Stati.keyboard_testing:
                    result = ResourcesLocalized.keyboard_testing;
                    break;
                case EldaTor.Device.Stati.bly_updating:
                    result = ResourcesLocalized.bly_updating + remaining;
                    break;
                case EldaTor.Device.Stati.cabletesting:
                    result = ResourcesLocalized.cabletesting;
                    break;
                case EldaTor.Device.Stati.columbus_check:
                    result = ResourcesLocalized.columbus_check;
                    break;
                case EldaTor.Device.Stati.communication_error:
                    result = ResourcesLocalized.communication_error;
                    if (device is EldaTor.DeviceHermes && ((EldaTor.DeviceHermes)device).FirmwareUpgradeFailed)
                        result = result + " " + ResourcesLocalized.sol_fw_upgrade_failed;
                    break;
                // Shown with the same text as normal, but without any of the upgrade hints.
                case EldaTor.Device.Stati.successfullyUpdatedMessagebox:
                    result = ResourcesLocalized.normal;
                    break;
                case EldaTor.Device.Stati.printing:
                    result = ResourcesLocalized.printing;
                    break;
                case EldaTor.Device.Stati.beltprinterimages:
                    result = ResourcesLocalized.beltprinterimages;
                    break;
                case EldaTor.Device.Stati.unkown:
                    result = ResourcesLocalized.unknown;
                    break;
                case EldaTor.Device.Stati.unusable:
                    result = ResourcesLocalized.unusable;
                    break;
                case EldaTor.Device.Stati.fwupgradefinished:
                    result = ResourcesLocalized.fwupgradefinished;
                    break;
                case EldaTor.Device.Stati.waiting_for_cabletest:
                    result = ResourcesLocalized.waiting_for_cabletest;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Produces "Devicetype S/N:serial", for example "Hermes S/N:1234".
        /// </summary>
        public override string ToString()
        {
            String result = "";
            result += _device.Devicetype + " S/N:" + Serialnumber;
            return result;
        }

        /// <summary>
        /// Each subclass supplies its own display name.
        /// </summary>
        public abstract string NameAsText
        {
            get;
        }
    }
}
