/*
 * Shows handheld devices in a list and runs actions on the selected ones from a context menu:
 * requesting log files, upgrading firmware, uploading beltprinter images and menucards, and
 * opening status, setup and firmware-error windows. Opening the menu calls EnableDisableMenuItems,
 * which reduces the selection to flags that set each item's Enabled and Visible state, and a false
 * result cancels the menu. Log file, firmware and emulated beltprinter transfers are added to
 * upgradedMobileDevices and end in hermes_DownbOrUploadFinishedEvent. That handler moves to the UI
 * thread, removes the device and, when none are left, reports the collected timeouts and errors.
 * Starting these transfers calls PreventOrAllowShutdown(true) and disables items on DordaDex, and
 * each finish calls PreventOrAllowShutdown(false) and enables them again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AlroVo;
using EldaTor;
using EldaTor.Rubicon;

namespace Galvonia.DordaDex.GUI
{
    internal class ListViewHandhelds: ListViewBase
    {
        /// <summary>
        /// Target path on the device for the firmware archive in the emulated (RubiconUpgrader)
        /// branch of UpgradeFirmware.
        /// </summary>
        private const string RubiconFirmwarePath = "/data/incoming/firmware.zip";

        private ContextMenuStrip ctxMenuHandhelds;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem ctxHandheldsRequestLogfiles;
        private ToolStripMenuItem ctxHandheldsUpgradeFirmware;
        private ToolStripMenuItem ctxHandheldsAbortUpgradingFirmware;
        private ToolStripMenuItem ctxHandheldsUpdateBeltprinterImages;
        private ToolStripMenuItem ctxHandheldsRequestStatus;
        private ToolStripMenuItem ctxHandheldsRequestSetup;
        private ToolStripMenuItem ctxHandheldsCancel;
        private ToolStripMenuItem ctxHandheldsAbortDownloadLogfiles;
        private ToolStripMenuItem ctxHandheldsExportMenuCard;
        private OpenFileDialog ofdMenucard;

        // Mobile devices which are currently upgraded or who are downloading the logfiles:
        private List<DeviceHandheld> upgradedMobileDevices = new List<DeviceHandheld>();
        /// <summary>
        /// Comma-separated serial numbers of devices whose transfer ended with Timeout.
        /// RequestLogFiles and UpgradeFirmware reset it, and so does the finish handler once no
        /// tracked device is left.
        /// </summary>
        private String timedOutMobileDevices = String.Empty;
        /// <summary>
        /// Collects "serial: text" entries for Error results. It is shown in one message box and
        /// cleared when upgradedMobileDevices becomes empty.
        /// </summary>
        private String errorMobileDevices = String.Empty;

        // Upload beltprinter images:
        private MultiFileUploader beltprinterImagesUploader = null;

        /// <summary>
        /// The single floating firmware-error window. CreateFWUpdateErrorsForm creates it on first
        /// use and CloseFWUpdateErrorsForm discards it, so later errors are added to the same
        /// window until it is discarded.
        /// </summary>
        private SolFWUpdateErrors frmSolFWUpdateErrors = null;

        #region Constructors

        public ListViewHandhelds()
        {
            InitializeComponent();

            // chAvailable and chVersion are columns inherited from ListViewBase. Their captions
            // are replaced between SuspendLayout and ResumeLayout so the list lays out once.
            SuspendLayout();
            chAvailable.Text = ResourcesLocalized.available;
            chVersion.Text = ResourcesLocalized.version;
            ResumeLayout();
            lblHeader.Text = ResourcesLocalized.title_handhelds;
        }

        /// <summary>
        /// The window is closed only if it is visible, but the reference is cleared in every case,
        /// so the next CreateFWUpdateErrorsForm builds an empty window.
        /// </summary>
        private void CloseFWUpdateErrorsForm()
        {
            if (frmSolFWUpdateErrors != null && frmSolFWUpdateErrors.Visible)
                frmSolFWUpdateErrors.Close();
            frmSolFWUpdateErrors = null;
        }

        /// <summary>
        /// Does nothing if a window already exists, so an open window keeps its position and its
        /// entries, and new devices are added to it.
        /// </summary>
        private void CreateFWUpdateErrorsForm()
        {
            if (frmSolFWUpdateErrors == null)
            {
                frmSolFWUpdateErrors = new SolFWUpdateErrors();
                // show popup form always on the screen area where it does not conflict 
                // with the main window form:
                int leftOfMain = FindForm().Left;
                int rightOfScreen = Screen.PrimaryScreen.Bounds.Width - FindForm().Right;
                int diff = rightOfScreen - this.LeftOfProgressBar;
                int leftOfErrorMessage = (leftOfMain > diff) ? leftOfMain - frmSolFWUpdateErrors.Width : this.PointToScreen(new Point(LeftOfProgressBar, 0)).X;
                if (leftOfErrorMessage < 0)
                    leftOfErrorMessage = 0;
                int rightOfErrorMessage = leftOfErrorMessage + frmSolFWUpdateErrors.Width;
                // If the popup would run past the right screen edge it is pulled left. Math.Max
                // keeps it at 0 when the popup is wider than the screen.
                if (rightOfErrorMessage > Screen.PrimaryScreen.Bounds.Width)
                    leftOfErrorMessage = Math.Max(0, Screen.PrimaryScreen.Bounds.Width - frmSolFWUpdateErrors.Width);
                frmSolFWUpdateErrors.Left = leftOfErrorMessage;
                frmSolFWUpdateErrors.Top = FindForm().Top;
            }
        }
        #endregion

        #region Overrides
        internal override void AddDevice(GuiDevice device)
        {
            // Only a DeviceHermes gets the firmware-error handler; other device types never open
            // the error window through this path. CleanupDevice detaches it again.
            base.AddDevice(device);
            DeviceHermes hermes = device._device as DeviceHermes;
            if (hermes != null)
                hermes.FWUpdateErrorMessageArrived += new DeviceEventHandler(hermes_FWUpdateErrorMessageArrived);
        }

        protected override ListViewItemBase MakeListViewItem(GuiDevice device)
        {
            return new ListViewItemHandheld(device);
        }

        /// <summary>
        /// Detaches both handlers so a removed device no longer calls into this list. A new
        /// delegate for the same target and method compares equal and removes the earlier
        /// subscription, and removing one that was never added (no log download requested) has no
        /// effect.
        /// </summary>
        protected override void CleanupDevice(ListViewItemBase lvItem)
        {
            DeviceHermes hermes = ((GuiDevice)lvItem.Tag)._device as DeviceHermes;
            if (hermes != null)
            {
                hermes.FWUpdateErrorMessageArrived -= new DeviceEventHandler(hermes_FWUpdateErrorMessageArrived);
                hermes.LogFilesReadFinishedEvent -= new EldaTorActionEventHandler(hermes_DownbOrUploadFinishedEvent);
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Is false only when some device is not normal and is a DeviceHermes that is not connected
        /// via IP. Non-Hermes devices and IP-connected Hermes never make it false, and an empty
        /// device list gives true.
        /// </summary>
        internal bool AllRadioDevicesNormal
        {
            get
            {
                bool allDevicesAreNormal = true;
                foreach (EldaTor.Device device in AllDevices)
                {
                    DeviceHermes hermes = device as DeviceHermes;
                    if (device.Status != EldaTor.Device.Stati.normal && (hermes != null && !hermes.isConnectedViaIP()))
                    {
                        allDevicesAreNormal = false;
                        break;
                    }
                }
                return allDevicesAreNormal;
            }
        }

        internal void AbortDownloadLogfiles()
        {
            foreach (ListViewItemHandheld item in SelectedItems)
            {
                // The direct cast expects each selected device to be a DeviceHermes. A download is
                // aborted only when the device is not in the normal state and has a logDownloader.
                DeviceHermes hermes = (DeviceHermes)((GuiDevice)item.Tag)._device;
                if (hermes != null)
                {
                    if (hermes.Status != Device.Stati.normal)
                    {
                        if (hermes.logDownloader != null)
                        {
                            hermes.logDownloader.AbortDownload();
                        }
                    }
                }
                // Enables the DordaDex items again after each selected item is handled.
                this.DordaDex.CheckEnableDisableItems(true);
            }
        }


        internal void AbortUpgradingFirmware()
        {
            foreach (ListViewItemHandheld item in SelectedItems)
            {
                DeviceHandheld handheld = (DeviceHandheld)item.Device;
                if (handheld != null)
                {
                    // Only devices in FW_updating are aborted, through the fwUpdater that
                    // UpgradeFirmware stored on the device. The finish handler later clears it.
                    if (handheld.Status == Device.Stati.FW_updating)
                    {
                        ZalmetroLog.WriteLine("Abort FW-update of Hermes " + handheld.Serialnumber);
                        handheld.fwUpdater.AbortTransfer();
                    }
                }
            }
            this.DordaDex.CheckEnableDisableItems(true);
        }

        /// <summary>
        /// Enable or disable all items
        /// </summary>
        internal override void EnableItems(bool enable)
        {
            foreach (ListViewItemHandheld item in Items)
            {
                Device device = item.Device;
                // Items of devices reached over IP keep their Enabled state, so only the other
                // items follow the enable argument.
                if (!device.DeviceOverIP)
                    item.Enabled = enable;
            }
        }


        internal bool EnableDisableMenuItems( bool firmwareInitialized, 
            ToolStripMenuItem mnuRequestLogfiles, ToolStripMenuItem mnuAbortDownloadingLogFiles, 
            ToolStripMenuItem mnuUpgradeFirmware, ToolStripMenuItem mnuAbortUpgradingFirmware, 
            ToolStripMenuItem mnuRequestStatus, ToolStripMenuItem mnuRequestSetup,
            ToolStripMenuItem mnuUpdateBeltprinterImages, ToolStripMenuItem mnuCancel, ToolStripMenuItem mnuExportMenuCard)
        {
            // Each flag starts as "something is selected" and is cleared by any selected device
            // that fails its test, so after the loop a flag means that every selected device
            // passed. With nothing selected every flag is false, and only mnuCancel and the return
            // value depend on other inputs.
            Boolean oneOrMoreDevicesSelected = SelectedItems.Count > 0;
            Boolean selectedAreHermes = oneOrMoreDevicesSelected;
            Boolean exportMenuCardPossible = oneOrMoreDevicesSelected;
            Boolean connectedViaIP = oneOrMoreDevicesSelected;
            Boolean enableRequestStatus = oneOrMoreDevicesSelected;
            Boolean enableRequestLogFiles = oneOrMoreDevicesSelected;
            Boolean logCompressionPossible = oneOrMoreDevicesSelected;
            Boolean enableUpgrade = oneOrMoreDevicesSelected;
            Boolean enableAbortDownloadingLogFiles = oneOrMoreDevicesSelected;
            Boolean enableAbortUpgrade = oneOrMoreDevicesSelected;
            Boolean hermesSolPlus = oneOrMoreDevicesSelected;
            Boolean enableFWUpdateErrorMessage = oneOrMoreDevicesSelected;
            foreach (ListViewItemHandheld item in SelectedItems)
            {
                DeviceHandheld handheld = (DeviceHandheld)item.Device;
                DeviceHermes hermes = handheld as DeviceHermes;
                // Any single non-Hermes device, emulated ones included, clears selectedAreHermes.
                // This hides the Hermes-only items: log files, status and setup.
                if (hermes == null)
                {
                    selectedAreHermes = false;
                }
                if ((hermes != null || handheld.IsEmulation) && oneOrMoreDevicesSelected)
                {
                    // Upgrade stays enabled only if HermesFWVersion allows the device to be
                    // updated and it is not a TFT Hermes while IsTFTVersion is false.
                    if (!(HermesFWVersion.DeviceCanBeUpdated(handheld) && 
                        !(hermes != null && hermes.IsTFT && HermesFWVersion.IsTFTVersion == false)))
                    {
                        enableUpgrade = false;
                    }
                    // selectedAreHermes is part of the test, so once a non-Hermes device appears
                    // earlier in the selection, later Hermes devices no longer clear the SolPlus,
                    // compression, error-message or export flags.
                    if (hermes != null && selectedAreHermes)
                    {
                        exportMenuCardPossible = false;
                        if (!hermes.FirmwareUpgradeFailed)
                            enableFWUpdateErrorMessage = false;
                        if (!hermes.IsSolPlus)
                            hermesSolPlus = false;
                        if (!ZipLogDownloader.LogCompressionPossible(hermes))
                        {
                            logCompressionPossible = false;
                        }
                    }

                    if (!handheld.isConnectedViaIP())
                        connectedViaIP = false;
                    if (!(handheld.Status == Device.Stati.normal))
                        enableRequestStatus = false;
                    if (!(handheld.Status == Device.Stati.logfile_downloading))
                        enableAbortDownloadingLogFiles = false;
                    if (!(handheld.Status == Device.Stati.FW_updating))
                        enableAbortUpgrade = false;
                }
                else
                {
                    // This branch runs for a device that is neither Hermes nor emulated, and also
                    // for every device after oneOrMoreDevicesSelected has been cleared. Export
                    // survives here only for emulated MAX or DON devices.
                    oneOrMoreDevicesSelected = false;
                    if ((handheld.Devicetype != Device.DeviceType.MAX && handheld.Devicetype != Device.DeviceType.DON) || !handheld.IsEmulation)
                    {
                        exportMenuCardPossible = false;
                    }
                }
            }
            // A selection that is fully IP-connected bypasses the state check. Otherwise this
            // list, LvOMRsOMTs and LvOMBs must all be normal or in communication error.
            Boolean actionsAllowed = connectedViaIP ||
                (AllNormalOrCommunicationError &&
                this.DordaDex.LvOMRsOMTs.AllNormalOrCommunicationError &&
                this.DordaDex.LvOMBs.AllNormalOrCommunicationError);
            // Log files need a Hermes-only selection that is IP-connected and in the normal state;
            // the result then comes from enableRequestLogFiles.
            mnuRequestLogfiles.Enabled = (
                actionsAllowed != false &&
                selectedAreHermes != false &&
                connectedViaIP != false &&
                enableRequestStatus != false
                    ? enableRequestLogFiles
                    : false);
            mnuAbortDownloadingLogFiles.Enabled = selectedAreHermes ? enableAbortDownloadingLogFiles : false;
            // Upgrade also needs initialized firmware versions and a selection of only Hermes or
            // emulated devices (oneOrMoreDevicesSelected still set).
            mnuUpgradeFirmware.Enabled = (
                actionsAllowed != false &&
                firmwareInitialized != false &&
                oneOrMoreDevicesSelected != false &&
                enableRequestStatus != false &&
                connectedViaIP != false
                    ? enableUpgrade
                    : false);
            // Uses the same gates as upgrade but yields connectedViaIP instead of enableUpgrade.
            // Whether the item is shown depends on exportMenuCardPossible.
            mnuExportMenuCard.Enabled = (
                actionsAllowed != false &&
                firmwareInitialized != false &&
                oneOrMoreDevicesSelected != false &&
                enableRequestStatus != false
                    ? connectedViaIP
                    : false);
            mnuAbortUpgradingFirmware.Enabled = oneOrMoreDevicesSelected ? enableAbortUpgrade : false;

            mnuRequestLogfiles.Visible =
                    actionsAllowed != false &&
                    selectedAreHermes != false &&
                    mnuUpgradeFirmware.Enabled == false;
            // Request Status needs every selected device to be a Hermes in the normal state and
            // connected via IP. Request Setup below simply follows it.
            mnuRequestStatus.Enabled = (
                actionsAllowed != false &&
                selectedAreHermes != false &&
                enableRequestStatus != false
                    ? connectedViaIP
                    : false);

            mnuRequestSetup.Enabled = actionsAllowed != false &&  mnuRequestStatus.Enabled != false;
            // Only a single-device selection qualifies, and both printer image paths must be set.
            // hermesSolPlus is cleared only by a Hermes that is not SolPlus, so an emulated device
            // passes that test.
            mnuUpdateBeltprinterImages.Enabled = (
                actionsAllowed != false &&
                oneOrMoreDevicesSelected != false &&
                enableRequestStatus != false &&
                hermesSolPlus != false &&
                connectedViaIP != false && SelectedItems.Count == 1 && 
                !String.IsNullOrEmpty(EldaTor.EldaTor.printerImageA) && !String.IsNullOrEmpty(EldaTor.EldaTor.printerImageB));
            // Each action and its abort item take turns. Example: one Hermes in
            // logfile_downloading leaves enableRequestStatus false and
            // enableAbortDownloadingLogFiles true. Request Logfiles is then disabled, Abort is
            // enabled and shown, and Request Logfiles is hidden.
            mnuAbortDownloadingLogFiles.Visible =
                selectedAreHermes &&
                mnuAbortDownloadingLogFiles.Enabled != false &&
                mnuRequestLogfiles.Enabled == false;
            mnuRequestLogfiles.Visible = selectedAreHermes && mnuAbortDownloadingLogFiles.Enabled == false;
            // Abort Upgrading is shown only while it is enabled and Upgrade is not, and Upgrade is
            // hidden while Abort is enabled.
            mnuAbortUpgradingFirmware.Visible =
                oneOrMoreDevicesSelected &&
                mnuAbortUpgradingFirmware.Enabled != false &&
                mnuUpgradeFirmware.Enabled == false;
            mnuUpgradeFirmware.Visible = oneOrMoreDevicesSelected && mnuAbortUpgradingFirmware.Enabled == false;
            mnuRequestStatus.Visible = selectedAreHermes;
            mnuRequestSetup.Visible = selectedAreHermes;
            mnuUpdateBeltprinterImages.Visible = oneOrMoreDevicesSelected;
            mnuExportMenuCard.Visible = exportMenuCardPossible;
            // The caller may pass null for the cancel item; when present it is always hidden.
            if (mnuCancel != null)
                mnuCancel.Visible = false;
            // A false result cancels the context menu in ctxMneuHandhelds_Opening, so the menu
            // opens only for a Hermes or emulated selection, or one that can export a menucard.
            return oneOrMoreDevicesSelected || exportMenuCardPossible;
        }

        /// <summary>
        /// Only the first selected device is used, and only an emulated device connected via IP
        /// gets an upload. In every other case the file is prepared and nothing is sent.
        /// </summary>
        internal void ExportMenucard()
        {
            if (ofdMenucard.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The finally block restores the cursor on every path, including the early
                    // return when GetMenucard yields null.
                    this.DordaDex.Cursor = Cursors.WaitCursor;
                    string fullPathToMenucardMem = GetMenucard(ofdMenucard.FileName);
                    if (fullPathToMenucardMem == null)
                        return;
                    DeviceHandheld device = SelectedDevices[0] as DeviceHandheld;
                    if (device != null && device.isConnectedViaIP())
                    {
                        if (device.IsEmulation)
                        {
                            RubiconUpgrader rubiconUpgrader =
                                new RubiconUpgrader(device, fullPathToMenucardMem,
                                                    "/sdcard/menucard.mem", RubiconUpgradeType.Menucard);
                            // The upload finishes in hermes_DownbOrUploadFinishedEvent. The device
                            // is not added to upgradedMobileDevices here, so that handler finds
                            // nothing to remove.
                            rubiconUpgrader.FileUploadFinishedEvent += new EldaTorActionEventHandler(hermes_DownbOrUploadFinishedEvent);
                            rubiconUpgrader.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ZalmetroLog.WriteLine(ex.ToString());
                    string msg = string.Format(ResourcesLocalized.menucard_export_error, ofdMenucard.FileName) + Environment.NewLine + ex.Message;
                    ZalmetroLog.WriteLine(msg);
                    MessageBox.Show(msg);
                }
                finally
                {
                    this.DordaDex.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Returns the path of a .mem file, or null if the user cancels or picks an unsupported
        /// type. The extension is compared in lower case, so ".LAY" also matches. A .lay file is
        /// converted by the modal export dialog into a .mem in the temp folder. Example: Menu.lay
        /// gives &lt;temp&gt;\Menu.mem.
        /// </summary>
        public string GetMenucard(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower();
            if ( ext == ".lay" ) {
                // The output name comes from ofdMenucard.FileName, not from the fileName argument;
                // the two are equal when ExportMenucard calls this method.
                string fullPathToMenucardMem = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(ofdMenucard.FileName) + ".mem");
                if (OmanOrdermenuExport.MainForm.ShowModalDialog(this, fileName, fullPathToMenucardMem))
                    return fullPathToMenucardMem;
                else
                    return null;
            } else if ( ext == ".mem" ) {
                return fileName;
            } else {
                MessageBox.Show(this, "Only .mem or .lay files are supported.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
        }

        internal void RequestLogFiles(bool compressed)
        {
            // Only the timeout list is reset here; error entries from earlier runs stay until the
            // tracked list empties.
            timedOutMobileDevices = string.Empty;
            lock (upgradedMobileDevices)
            {
                foreach (ListViewItemHandheld item in SelectedItems)
                {
                    DeviceHermes hermes = (DeviceHermes)((GuiDevice)item.Tag)._device;
                    ZalmetroLog.WriteLine("starting logfile download for device: " + hermes.Serialnumber);
                    hermes.logFileDownload(compressed);
                    // Removing before adding keeps a repeated request from subscribing the finish
                    // handler twice on the same device.
                    hermes.LogFilesReadFinishedEvent -= new EldaTorActionEventHandler(hermes_DownbOrUploadFinishedEvent);
                    hermes.LogFilesReadFinishedEvent += new EldaTorActionEventHandler(hermes_DownbOrUploadFinishedEvent);
                    // The device is tracked under the lock that the finish handler also takes, so
                    // the final report waits until every selected download has finished.
                    upgradedMobileDevices.Add(hermes);
                }
            }
            this.DordaDex.PreventOrAllowShutdown(true);
            this.DordaDex.CheckEnableDisableItems(false);
        }

        internal void RequestSetup()
        {
            // Only the first selected item is used. The device is null when nothing is selected or
            // the device is not a DeviceHermes, and SetupForm receives that value unchanged.
            DeviceHermes device = SelectedItems.Count > 0 ? ((GuiDevice)SelectedItems[0].Tag)._device as DeviceHermes : null;
            SetupForm form = new SetupForm(device);
            form.StartPosition = FormStartPosition.CenterParent;
            // Items stay disabled while the modal form is open and are enabled again after it
            // closes.
            this.DordaDex.CheckEnableDisableItems(false);
            form.ShowDialog(this.DordaDex);
            this.DordaDex.CheckEnableDisableItems(true);
        }

        internal void RequestStatus()
        {
            this.DordaDex.CheckEnableDisableItems(false);
            // One modal StatusForm opens per selected device, in turn; the next opens only after
            // the previous one is closed.
            foreach (ListViewItemHandheld item in SelectedItems)
            {
                DeviceHermes device = (DeviceHermes)((GuiDevice)item.Tag)._device;
                StatusForm statusForm = new StatusForm(device);
                statusForm.StartPosition = FormStartPosition.CenterParent;
                statusForm.ShowDialog(this.DordaDex);
            }
            this.DordaDex.CheckEnableDisableItems(true);
        }

        internal void ShowFWUpdateErrorMessage()
        {
            // Adds every selected device to the error window, which is created first if none
            // exists.
            CreateFWUpdateErrorsForm();
            foreach (ListViewItemHandheld item in SelectedItems)
                frmSolFWUpdateErrors.Add((DeviceHermes)((GuiDevice)item.Tag)._device);
            frmSolFWUpdateErrors.Show();
        }

        internal void StartRangeCheck(DeviceHandheld device)
        {
            // Range-check progress is shown only for a device that has a list item; StopRangeCheck
            // delegates to the base StopProgress.
            ListViewItemBase hermesLvi = GetListViewItem(device);
            if (hermesLvi != null)
                hermesLvi.ShowProgress(DordaDexProgressType.RangeCheck);
        }

        internal void StopRangeCheck(DeviceHandheld device)
        {
            base.StopProgress(device);
        }

        internal void UpdateBeltprinterImages()
        {
            // Works on the first selected device only, and only if it is connected via IP. The
            // menu allows this action only for a single selection.
            DeviceHandheld handheld = SelectedDevices[0] as DeviceHandheld;
            if (handheld != null && handheld.isConnectedViaIP())
            {
                if (handheld.IsEmulation)
                {
                    DeviceHandheld hermes = handheld;
                    // The two arrays pair by index: image A goes to the first target and image B
                    // to the second.
                    string[] filesForUpload = new string[] { EldaTor.EldaTor.printerImageA, EldaTor.EldaTor.printerImageB };
                    string[] targetsForUpload = new string[] { "/sdcard/PrinterImageA", "/sdcard/PrinterImageB" };
                    RubiconUpgrader upgrader = new RubiconUpgrader(hermes, filesForUpload, targetsForUpload, RubiconUpgradeType.BeltprinterImages);
                    // The emulated branch is tracked in upgradedMobileDevices and ends in
                    // hermes_DownbOrUploadFinishedEvent, like the other transfers.
                    lock (upgradedMobileDevices)
                    {
                        upgradedMobileDevices.Add(hermes);
                    }
                    upgrader.FileUploadFinishedEvent +=
                        new EldaTorActionEventHandler(hermes_DownbOrUploadFinishedEvent);
                    upgrader.Start();
                }
                else
                {
                    // The Hermes branch is not tracked in the list. Its uploader is kept in a
                    // field and ends in beltprinterImagesUploader_FileUploadFinishedEvent.
                    DeviceHermes hermes = (DeviceHermes)((GuiDevice)SelectedItems[0].Tag)._device;

                    string[] filesForUpload = new string[] { EldaTor.EldaTor.printerImageA, EldaTor.EldaTor.printerImageB };
                    string[] targetsForUpload = new string[] { @"system/beltprinter/PrinterImageA", @"system/beltprinter/PrinterImageB" };
                    this.beltprinterImagesUploader = new MultiFileUploader(hermes, filesForUpload, targetsForUpload);
                    beltprinterImagesUploader.FileUploadFinishedEvent += new EldaTorActionEventHandler(beltprinterImagesUploader_FileUploadFinishedEvent);
                    beltprinterImagesUploader.Start();
                }
                ListViewBase.StartProgress(SelectedItems);
                this.DordaDex.PreventOrAllowShutdown(true);
                this.DordaDex.CheckEnableDisableItems(false);
            }
        }

        internal void UpgradeFirmware()
        {
            // The error window is closed first so that errors from this run appear in a new, empty
            // window.
            CloseFWUpdateErrorsForm();
            this.timedOutMobileDevices = string.Empty;
            bool started = false;
            // Holding the lock during the whole start loop keeps finish handlers from emptying the
            // list and reporting before every upgrader has been started. Devices that are not
            // connected via IP are skipped.
            lock (upgradedMobileDevices)
            {
                foreach (ListViewItemHandheld item in SelectedItems)
                {
                    DeviceHandheld handheld = item.Device as DeviceHandheld;
                    if (handheld.isConnectedViaIP())
                    {
                        IFWUpgrader fuUpdater = null;
                        if (handheld.IsEmulation)
                        {
                            string filename = LibManager.EldaTorInstance.getRubiconArchiveFileName();
                            fuUpdater = new RubiconUpgrader(handheld, filename, RubiconFirmwarePath, RubiconUpgradeType.Firmware);
                        }
                        else
                        {
                            DeviceHermes hermes = handheld as DeviceHermes;
                            if (hermes != null)
                            {
                                if (HermesFWVersion.DeviceCanBeUpdated(hermes))
                                {
                                    fuUpdater = new HermesFWUpgrader(hermes, "update");
                                }
                            }
                        }
                        // The upgrader stays null for a non-emulated device that is not
                        // DeviceHermes, or that HermesFWVersion says cannot be updated. Such
                        // devices are skipped silently but still get the progress display below
                        // when another selected device starts.
                        if (fuUpdater != null)
                        {
                            // start file Upload
                            try
                            {
                                // Switches off CheckAlive on a Hermes before the upload starts.
                                // fwUpdater is set before Start so AbortUpgradingFirmware can
                                // reach the running transfer.
                                SetCheckAlive(handheld, false);
                                handheld.fwUpdater = fuUpdater;
                                // Removing before adding keeps the finish handler from being
                                // subscribed more than once.
                                fuUpdater.FileUploadFinishedEvent -= new EldaTorActionEventHandler(hermes_DownbOrUploadFinishedEvent);
                                fuUpdater.FileUploadFinishedEvent += new EldaTorActionEventHandler(hermes_DownbOrUploadFinishedEvent);
                                fuUpdater.Start(); // downloads FW update
                                upgradedMobileDevices.Add(handheld);
                                started = true;
                            }
                            catch (Exception ex)
                            {
                                // A start failure marks only this device as communication_error
                                // with the exception text, and it is not tracked. The remaining
                                // devices still start.
                                item.Device.StatusAdditionalInfo = ex.Message;
                                item.Device.Status = Device.Stati.communication_error;
                            }
                        }
                    }
                }
                // If no upgrader started, the method returns inside the lock, so no progress is
                // shown and shutdown stays allowed.
                if (!started)
                    return;
            }
            StartProgress(SelectedItems);
            this.DordaDex.PreventOrAllowShutdown(true);
            this.DordaDex.CheckEnableDisableItems(false);
        }

        /// <summary>
        /// Only a DeviceHermes has CheckAlive; other handhelds are left unchanged.
        /// </summary>
        private void SetCheckAlive(DeviceHandheld device, bool checkAlive)
        {
            DeviceHermes hermes = device as DeviceHermes;
            if (hermes != null) {
                hermes.CheckAlive = checkAlive;
            }
        }

        /// <summary>
        /// Moves the call to the UI thread and then only unsubscribes itself from the
        /// RubiconUpgrader that raised it.
        /// </summary>
        private void rubicon_FileUploadFinishedEvent(object sender, EldaTorActionEventArgs e)
        {
            if (this.InvokeRequired)
                this.BeginInvoke(new EldaTorActionEventHandler(rubicon_FileUploadFinishedEvent), new object[] { sender, e });
            else
            {
                RubiconUpgrader upgrader = (RubiconUpgrader)sender;
                upgrader.FileUploadFinishedEvent -= new EldaTorActionEventHandler(rubicon_FileUploadFinishedEvent);
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Closes the floating error window together with the list so it does not outlive the
            // control.
            CloseFWUpdateErrorsForm();
            base.OnHandleDestroyed(e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// BeginInvoke re-enters this method on the UI thread. There it unsubscribes, clears the
        /// field so a new upload can be created, and finishes through FinishCleanup with the
        /// beltprinter error text.
        /// </summary>
        private void beltprinterImagesUploader_FileUploadFinishedEvent(object sender, EldaTorActionEventArgs e)
        {
            if (this.InvokeRequired)
                this.BeginInvoke(new EldaTorActionEventHandler(beltprinterImagesUploader_FileUploadFinishedEvent), new object[] { sender, e });
            else
            {
                beltprinterImagesUploader.FileUploadFinishedEvent -= new EldaTorActionEventHandler(beltprinterImagesUploader_FileUploadFinishedEvent);
                beltprinterImagesUploader = null;
                IFWUpgrader upgrader = (IFWUpgrader)sender;
                FinishCleanup(e, ResourcesLocalized.error_beltprinter_images_update, (DeviceHandheld)upgrader.Device);
            }
        }

        /// <summary>
        /// Finish handling for the beltprinter images upload.
        /// </summary>
        private void FinishCleanup(EldaTorActionEventArgs e, string timeoutMessage, DeviceHandheld device)
        {
            // Sets the device back to normal whatever the result. Only Timeout shows a message; an
            // Error result is not reported here.
            base.StopProgress(device);
            device.Status = Device.Stati.normal;
            this.DordaDex.PreventOrAllowShutdown(false);

            if (e.Result == EldaTorActionResult.Timeout)
            {
                ZalmetroLog.WriteLine(device.Serialnumber + " upload timed out");
                MessageBox.Show(timeoutMessage + Environment.NewLine + e.Text + Environment.NewLine + ResourcesLocalized.check_service_station);
            }
            this.DordaDex.CheckEnableDisableItems(true);
        }

        /// <summary>
        /// The sender is the DeviceHandheld itself for log downloads, or an IFWUpgrader for
        /// firmware, menucard and emulated image uploads. The device is taken from whichever it is.
        /// </summary>
        private void hermes_DownbOrUploadFinishedEvent(object sender, EldaTorActionEventArgs e)
        {
            if (this.InvokeRequired)
                this.BeginInvoke(new EldaTorActionEventHandler(hermes_DownbOrUploadFinishedEvent), new object[] { sender, e });
            else
            {
                DeviceHandheld device = null;
                if (sender is DeviceHandheld)
                    device = (DeviceHandheld)sender;
                else
                    device = (DeviceHandheld)((IFWUpgrader)sender).Device;
                // Emulated devices get their status and progress reset here; other devices keep
                // whatever state they report.
                if (device.IsEmulation)
                {
                    device.Status = Device.Stati.normal;
                    device.Progress = 0;
                }
                ZalmetroLog.WriteLine(device.Serialnumber + " hermes_DownbOrUploadFinishedEvent result=" + e.Result);
                base.StopProgress(device);
                lock (upgradedMobileDevices)
                {
                    // The break after Remove is needed because changing a List during foreach
                    // would throw InvalidOperationException on the next iteration.
                    foreach (DeviceHandheld handheld in upgradedMobileDevices)
                    {
                        if (handheld.Equals(device))
                        {
                            upgradedMobileDevices.Remove(handheld);
                            handheld.fwUpdater = null;
                            break;
                        }
                    }
                    // Serials are joined with ", ". Example: a timeout on 101 and then on 102
                    // gives "101, 102".
                    if (e.Result == EldaTorActionResult.Timeout)
                        timedOutMobileDevices += ((timedOutMobileDevices.Length == 0) ? "" : ", ") + device.Serialnumber.ToString();
                    else if (e.Result == EldaTorActionResult.Error)
                        this.errorMobileDevices += ((errorMobileDevices.Length == 0) ? "" : ", ") + device.Serialnumber.ToString() + ": " + e.Text;

                    // The report runs only when the last tracked device has finished. Timeouts are
                    // only written to the log, errors are shown in one message box, and both lists
                    // are then cleared.
                    if (upgradedMobileDevices.Count == 0)
                    {
                        if (timedOutMobileDevices.Length > 0)
                        {
                            ZalmetroLog.WriteLine(string.Format(ResourcesLocalized.device_timed_out, LibManager.EldaTorInstance.DefaultTimeout / 1000) + Environment.NewLine + timedOutMobileDevices + ":" + Environment.NewLine + ResourcesLocalized.check_service_station);
                        }
                        if (!String.IsNullOrEmpty(errorMobileDevices))
                            MessageBox.Show(errorMobileDevices);
                        timedOutMobileDevices = string.Empty;
                        errorMobileDevices = string.Empty;
                    }
                }
                // Shutdown is allowed and items are enabled after every finish, even while other
                // tracked devices are still running.
                this.DordaDex.PreventOrAllowShutdown(false);
                this.DordaDex.CheckEnableDisableItems(true);
            }
        }
    
        private void hermes_FWUpdateErrorMessageArrived(object sender, DeviceEventArgs e)
        {
            // Firmware errors arrive from the device's thread. They are moved to the UI thread,
            // where the device is added to the error window, which is created if needed and shown.
            if (this.InvokeRequired)
                this.BeginInvoke(new EventHandler<DeviceEventArgs>(hermes_FWUpdateErrorMessageArrived), new object[] { sender, e});
            else
            {
                CreateFWUpdateErrorsForm();
                frmSolFWUpdateErrors.Add((DeviceHermes)e.device);
                frmSolFWUpdateErrors.Show();
            }
        }

        private void ctxMneuHandhelds_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The abort items work in any device state. Every other item runs only when
            // SelectedDevicesAreNormal, and the Cancel item matches no branch, so it just closes
            // the menu.
            ctxMenuHandhelds.Hide();
            if (e.ClickedItem.Equals(ctxHandheldsAbortDownloadLogfiles))
                AbortDownloadLogfiles();
            else if (e.ClickedItem.Equals(ctxHandheldsAbortUpgradingFirmware))
                AbortUpgradingFirmware();
            else if (SelectedDevicesAreNormal)
            {
                // Log files requested from the menu are always compressed.
                if (e.ClickedItem.Equals(ctxHandheldsRequestLogfiles))
                    RequestLogFiles(true);
                else if (e.ClickedItem.Equals(ctxHandheldsRequestSetup))
                    RequestSetup();
                else if (e.ClickedItem.Equals(ctxHandheldsRequestStatus))
                    RequestStatus();
                else if (e.ClickedItem.Equals(ctxHandheldsUpdateBeltprinterImages))
                    UpdateBeltprinterImages();
                else if (e.ClickedItem.Equals(ctxHandheldsUpgradeFirmware))
                    UpgradeFirmware();
                else if (e.ClickedItem.Equals(ctxHandheldsExportMenuCard))
                    ExportMenucard();
            }
        }

        private void ctxMneuHandhelds_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Recomputes the menu on each opening from the current selection and cancels the
            // opening when EnableDisableMenuItems returns false.
            e.Cancel = !EnableDisableMenuItems(this.DordaDex.FWVersionsAreInitialized, ctxHandheldsRequestLogfiles,
            ctxHandheldsAbortDownloadLogfiles, ctxHandheldsUpgradeFirmware, ctxHandheldsAbortUpgradingFirmware,
            ctxHandheldsRequestStatus, ctxHandheldsRequestSetup,
            ctxHandheldsUpdateBeltprinterImages, ctxHandheldsCancel, ctxHandheldsExportMenuCard);
        }

        #endregion

        #region WindowsCode

        /// <summary>
        /// Builds the context menu and the menucard file dialog, which offers .lay and .mem files,
        /// and attaches the menu to this list. SetChildIndex(lblHeader, 0) puts the header label
        /// first in the z-order.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ctxMenuHandhelds = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ctxHandheldsRequestLogfiles = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxHandheldsAbortDownloadLogfiles = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxHandheldsUpgradeFirmware = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxHandheldsAbortUpgradingFirmware = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxHandheldsUpdateBeltprinterImages = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxHandheldsRequestStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxHandheldsRequestSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxHandheldsCancel = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxHandheldsExportMenuCard = new System.Windows.Forms.ToolStripMenuItem();
            this.ofdMenucard = new System.Windows.Forms.OpenFileDialog();
            this.ctxMenuHandhelds.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctxMneuHandhelds
            // 
            this.ctxMenuHandhelds.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctxHandheldsRequestLogfiles,
            this.ctxHandheldsAbortDownloadLogfiles,
            this.ctxHandheldsUpgradeFirmware,
            this.ctxHandheldsAbortUpgradingFirmware,
            this.ctxHandheldsUpdateBeltprinterImages,
            this.ctxHandheldsRequestStatus,
            this.ctxHandheldsRequestSetup,
            this.ctxHandheldsCancel,
            this.ctxHandheldsExportMenuCard});
            this.ctxMenuHandhelds.Name = "ctxMneuHandhelds";
            this.ctxMenuHandhelds.Size = new System.Drawing.Size(216, 202);
            this.ctxMenuHandhelds.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMneuHandhelds_Opening);
            this.ctxMenuHandhelds.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ctxMneuHandhelds_ItemClicked);
            // 
            // ctxHandheldsRequestLogfiles
            // 
            this.ctxHandheldsRequestLogfiles.Name = "ctxHandheldsRequestLogfiles";
            this.ctxHandheldsRequestLogfiles.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsRequestLogfiles.Text = "Request Logfiles";
            // 
            // ctxHandheldsAbortDownloadLogfiles
            // 
            this.ctxHandheldsAbortDownloadLogfiles.Name = "ctxHandheldsAbortDownloadLogfiles";
            this.ctxHandheldsAbortDownloadLogfiles.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsAbortDownloadLogfiles.Text = "Abort Download Logfiles";
            // 
            // ctxHandheldsUpgradeFirmware
            // 
            this.ctxHandheldsUpgradeFirmware.Name = "ctxHandheldsUpgradeFirmware";
            this.ctxHandheldsUpgradeFirmware.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsUpgradeFirmware.Text = "Upgrade Firmware";
            // 
            // ctxHandheldsAbortUpgradingFirmware
            // 
            this.ctxHandheldsAbortUpgradingFirmware.Name = "ctxHandheldsAbortUpgradingFirmware";
            this.ctxHandheldsAbortUpgradingFirmware.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsAbortUpgradingFirmware.Text = "Abort Upgrading Firmware";
            // 
            // ctxHandheldsUpdateBeltprinterImages
            // 
            this.ctxHandheldsUpdateBeltprinterImages.Name = "ctxHandheldsUpdateBeltprinterImages";
            this.ctxHandheldsUpdateBeltprinterImages.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsUpdateBeltprinterImages.Text = "Update Beltprinter-Images";
            // 
            // ctxHandheldsRequestStatus
            // 
            this.ctxHandheldsRequestStatus.Name = "ctxHandheldsRequestStatus";
            this.ctxHandheldsRequestStatus.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsRequestStatus.Text = "Request Status";
            // 
            // ctxHandheldsRequestSetup
            // 
            this.ctxHandheldsRequestSetup.Name = "ctxHandheldsRequestSetup";
            this.ctxHandheldsRequestSetup.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsRequestSetup.Text = "Request Setup";
            // 
            // ctxHandheldsCancel
            // 
            this.ctxHandheldsCancel.Name = "ctxHandheldsCancel";
            this.ctxHandheldsCancel.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsCancel.Text = "Cancel";
            // 
            // ctxHandheldsExportMenuCard
            // 
            this.ctxHandheldsExportMenuCard.Name = "ctxHandheldsExportMenuCard";
            this.ctxHandheldsExportMenuCard.Size = new System.Drawing.Size(215, 22);
            this.ctxHandheldsExportMenuCard.Text = "Upload Menucard";
            // 
            // ofdMenucard
            // 
            this.ofdMenucard.Filter = "Menucard designer project (*.lay)|*.lay|(*.mem)|*.mem";
            this.ofdMenucard.Title = "Find Menucard";
            // 
            // ListViewHandhelds
            // 
            this.ContextMenuStrip = this.ctxMenuHandhelds;
            this.Controls.SetChildIndex(this.lblHeader, 0);
            this.ctxMenuHandhelds.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
