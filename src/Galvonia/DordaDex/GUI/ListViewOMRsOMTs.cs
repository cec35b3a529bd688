/*
 * Shows OMR and OMT routers in a list and offers firmware upgrade, firmware downgrade and network
 * update through a context menu. Each time the menu opens, EnableDisableMenuItems checks the
 * status of this list and of the handheld and OMB lists to decide which entries are enabled. The
 * open is cancelled when neither upgrade nor network update is available. A click then hands the
 * chosen action to the upgrade manager, provided the selected devices are all in normal status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// List of OMRs and OMTs
    /// </summary>
    class ListViewOMRsOMTs : ListViewBase, IDeviceList
    {
        private ContextMenuStrip ctxMenuOMRsOMTs;
        private IContainer components;
        private ToolStripMenuItem ctxOMRsOMTsUpgradeFirmware;
        private ToolStripMenuItem ctxOMRsOMTsNetworkupdate;
        private ToolStripMenuItem ctxOMRsOMTsCancel;
        private ToolStripMenuItem ctxOMRsOMTsDowngradeFirmware;
        /// <summary>
        /// Constructor
        /// </summary>
        public ListViewOMRsOMTs()
        {
            this.InitializeComponent();
            this.lblHeader.Text = ResourcesLocalized.title_omrs_omts;
        }
        /// <summary>
        /// Creates specific OMRnOMT-ListviewItems
        /// </summary>
        /// <param name="device">Device to create GUI item</param>
        /// <returns>OMRnOMT-ListviewItem</returns>
        protected override ListViewItemBase MakeListViewItem(GuiDevice device)
        {
            return new ListViewItemOMROMT(device);
        }

        /// <summary>
        /// Sets the enabled and visible state of the menu entries and returns whether upgrade or
        /// network update is enabled. mnuCancel, mnuDowngrade and mnuNetworConfiguretion may be
        /// null, and are then skipped.
        /// </summary>
        internal bool EnableDisableMenuItems(bool firmwareInitialized,
               ToolStripMenuItem mnuNetworkupdate, ToolStripMenuItem mnuUpgradeFirmware,
               ToolStripMenuItem mnuCancel, ToolStripMenuItem mnuDowngrade,  ToolStripMenuItem mnuNetworConfiguretion)
        {
            mnuUpgradeFirmware.Visible = firmwareInitialized;
            mnuNetworkupdate.Visible = firmwareInitialized;

            bool selectedCommunicate = this.SelectedItems.Count > 0;
            bool onlyNormal = true;
            bool yougotHandheld = false;

            // The scan stops at the first device that is not in normal status or is of type OMB.
            // Such a device disables network update, and disables upgrade only when its item is
            // selected.
            foreach (ListViewItem item in this.Items)
            {
                GuiDevice gDevice = (GuiDevice)item.Tag;
                if (gDevice._device.Status != EldaTor.Device.Stati.normal || gDevice._device.Devicetype == EldaTor.Device.DeviceType.OMB)
                {
                    if (item.Selected)
                        selectedCommunicate = false;
                    onlyNormal = false;
                    break;
                }
            }
            if (onlyNormal)
            { 
                onlyNormal = this.AllDevicesEnabled && this.DordaDex.LvHandhelds.AllNormalOrCommunicationError && this.DordaDex.LvOMBs.AllNormal;

                // Downgrade is offered when some router here has an OMNet11 firmware file. As soon
                // as an OMT router is reached, the flag is cleared and the scan ends, so any OMT
                // in the list turns downgrade off.
                foreach (ListViewItem item in this.Items)
                {
                    GuiDevice gDevice = (GuiDevice)item.Tag;
                    if (gDevice._device is EldaTor.DeviceRouter)
                    {
                        if(gDevice._device.Devicetype==EldaTor.Device.DeviceType.OMT)
                        {
	                        yougotHandheld = false;
                            break;
                        }
                        yougotHandheld |= ((EldaTor.DeviceRouter)gDevice._device).OMNet11FWFileExists;
                    }
                }
            }
            
            // Upgrade needs a selection plus every row enabled, every handheld normal or in
            // communication error, and every OMB normal.
            mnuUpgradeFirmware.Enabled = selectedCommunicate && 
                                         this.AllDevicesEnabled && 
                                         this.DordaDex.LvHandhelds.AllNormalOrCommunicationError &&
                                         this.DordaDex.LvOMBs.AllNormal;
            mnuNetworkupdate.Enabled = onlyNormal && this.Items.Count > 0;
            // The optional configuration entry follows network update; the menu here passes null
            // for it.
            if (mnuNetworConfiguretion != null)
                mnuNetworConfiguretion.Enabled =mnuNetworkupdate.Enabled;
            if (mnuDowngrade != null)
                mnuDowngrade.Enabled = yougotHandheld;
            if (mnuCancel != null)
                mnuCancel.Visible = false;

            return mnuUpgradeFirmware.Enabled || mnuNetworkupdate.Enabled;
        }

        /// <summary>
        /// Ignores the click unless all selected devices are normal, then hands the chosen action
        /// to the upgrade manager.
        /// </summary>
        private void ctxMenuOMRsOMTs_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.ctxMenuOMRsOMTs.Hide();
            if (!SelectedDevicesAreNormal)
                return;

            if (e.ClickedItem.Equals(this.ctxOMRsOMTsNetworkupdate))
                UpgradeManager.NetworkUpdate();
            else if (e.ClickedItem.Equals(this.ctxOMRsOMTsUpgradeFirmware))
                this.UpgradeManager.UpgradeRouters();
            else if (e.ClickedItem.Equals(this.ctxOMRsOMTsDowngradeFirmware))
                this.UpgradeManager.DowngradeRouters();
        }

        private void ctxMenuOMRsOMTs_Opening(object sender, CancelEventArgs e)
        {
            e.Cancel = !this.EnableDisableMenuItems(this.DordaDex.FWVersionsAreInitialized,
                                            this.ctxOMRsOMTsNetworkupdate, this.ctxOMRsOMTsUpgradeFirmware,
                                            this.ctxOMRsOMTsCancel,this.ctxOMRsOMTsDowngradeFirmware,null);
        }
        #region Designer generated
        /// <summary>
        /// Builds the context menu with upgrade, downgrade, network update and cancel in that
        /// order, wires its Opening and ItemClicked handlers and attaches it to this list.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ctxMenuOMRsOMTs = new ContextMenuStrip(this.components);
            this.ctxOMRsOMTsUpgradeFirmware = new ToolStripMenuItem();
            this.ctxOMRsOMTsNetworkupdate = new ToolStripMenuItem();
            this.ctxOMRsOMTsCancel = new ToolStripMenuItem();
            this.ctxOMRsOMTsDowngradeFirmware = new ToolStripMenuItem();
            
            this.ctxMenuOMRsOMTs.SuspendLayout();
            this.SuspendLayout();

            // 
            // ctxMenuOmrsOmts
            // 
            this.ctxMenuOMRsOMTs.Items.AddRange(new ToolStripItem[] { 
                this.ctxOMRsOMTsUpgradeFirmware, 
                this.ctxOMRsOMTsDowngradeFirmware, 
                this.ctxOMRsOMTsNetworkupdate, 
                this.ctxOMRsOMTsCancel});

            this.ctxMenuOMRsOMTs.Name = "ctxMenuOMRsOMTs";
            this.ctxMenuOMRsOMTs.Size = new System.Drawing.Size(216, 92);
            this.ctxMenuOMRsOMTs.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenuOMRsOMTs_Opening);
            this.ctxMenuOMRsOMTs.ItemClicked += new ToolStripItemClickedEventHandler(this.ctxMenuOMRsOMTs_ItemClicked);

            this.ctxOMRsOMTsUpgradeFirmware.Name = "ctxOMRsOMTsUpgradeFirmware";
            this.ctxOMRsOMTsUpgradeFirmware.Size = new System.Drawing.Size(215, 22);
            this.ctxOMRsOMTsUpgradeFirmware.Text = "Upgrade Firmware";

            this.ctxOMRsOMTsDowngradeFirmware.Name = "ctxOMRsOMTsDowngradeFirmware";
            this.ctxOMRsOMTsDowngradeFirmware.Size = new System.Drawing.Size(215, 22);
            this.ctxOMRsOMTsDowngradeFirmware.Text = "Load OM Net 1.0 Firmware";

            this.ctxOMRsOMTsNetworkupdate.Name = "ctxOMRsOMTsNetworkupdate";
            this.ctxOMRsOMTsNetworkupdate.Size = new System.Drawing.Size(215, 22);
            this.ctxOMRsOMTsNetworkupdate.Text = "Networkupdate";

            this.ctxOMRsOMTsCancel.Name = "ctxOMRsOMTsCancel";
            this.ctxOMRsOMTsCancel.Size = new System.Drawing.Size(215, 22);
            this.ctxOMRsOMTsCancel.Text = "Cancel";

            this.ContextMenuStrip = ctxMenuOMRsOMTs;
            this.Controls.SetChildIndex(this.lblHeader, 0);
            this.ctxMenuOMRsOMTs.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

    }
}
