/*
 * Shows OMB routers in a list, flags any two or more that share a channel number and blinks their
 * channel cell red on a timer, and runs cable tests on the selected routers one after another.
 * Adding or removing a device, or changing a channel, re-runs the duplicate check, which starts or
 * stops the timer. A cable test queues the selected routers and starts the first. Each
 * finished-event appends a result line and starts the next. When the queue drains, the main form's
 * items are re-enabled, shutdown is allowed again and the collected results are shown. The context
 * menu's state is recomputed each time it opens, from this list and the other two device lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// List of OMBs
    /// </summary>
    class ListViewOMBs : ListViewBase, IDeviceList
    {
        /// <summary>
        /// Highest channel number offered by getAvailableChannels, read from its last entry in the
        /// constructor; it sizes the bucket array in CheckDuplicateChannels.
        /// </summary>
        private int maxChannelNumber = 0;
        private const int channelBlinkTime = 500;
        private ColumnHeader chOptions;
        private ColumnHeader chChannel;
        /// <summary>
        /// Results of the current cable test run, one line per router; null until Cabletest creates
        /// it, and shown by DoNextCableTest once the queue is empty.
        /// </summary>
        private StringBuilder cableTestMessage=null;
        /// <summary>
        /// Routers of the current cable test run in start order; the head is the one being tested,
        /// and it is removed only after its status has left waiting_for_cabletest.
        /// </summary>
        private List<EldaTor.DeviceRouter> ombsWaitingForCableTest = new List<EldaTor.DeviceRouter>();
        /// <summary>
        /// Blink phase shared by all flagged rows; timer_Tick flips it between the window colour
        /// and red.
        /// </summary>
        private Color currentColor = SystemColors.Window;

        private ContextMenuStrip ctxMenuOMBs;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem ctxOMBsCabletest;
        private ToolStripMenuItem ctxOMBsUpgradeFirmware;
        private ToolStripMenuItem ctxOMBsNetworkUpdate;
        private ToolStripMenuItem ctxOMBsCancel;
        private Timer timer;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem ctxOMBsChangeChannel;
        private ToolStripMenuItem ctxOMBsOptions;

        /// <summary>
        /// Constructor
        /// </summary>
        public ListViewOMBs()
        {
            this.InitializeComponent();
            this.SuspendLayout();
            // Puts the channel column at position 6; OnMouseUp treats a click inside subitem 6 as
            // a request to change the channel.
            this.Columns.Insert(6, this.chChannel);
            this.ResumeLayout();
            this.lblHeader.Text = ResourcesLocalized.title_ombs;

            List<EldaTor.Channel> allChannels = EldaTor.EldaTor.getAvailableChannels();
            // Uses the last channel in the list as the maximum, e.g. channels 1..16 give 16 and a
            // bucket array of 17 entries.
            maxChannelNumber=allChannels[allChannels.Count-1].ChannelNumber;
            // Hooked here and unhooked in OnHandleDestroyed; the timer itself only runs while
            // duplicates exist.
            this.timer.Tick+=new EventHandler(timer_Tick);
        }
        /// <summary>
        /// Looks for OMBs with same channelnumber and mark them 
        /// </summary>
        internal void CheckDuplicateChannels()
        {
            // One bucket per channel number, indexed directly by channel; index 0 is allocated but
            // never filled.
            List<ListViewItemOMB>[] channelLists = new List<ListViewItemOMB>[maxChannelNumber+1];
            for (int i = 0; i <= maxChannelNumber; i++)
                channelLists[i] = new List<ListViewItemOMB>();

            foreach (ListViewItemOMB lviOMB in this.Items)
            {
                int channelNumber = ((GuiNetworkDevice)lviOMB.Tag).Channel;
                // Channels of 0 or less are not bucketed, so such a router is never flagged as a
                // duplicate.
                if(channelNumber>0)
                    channelLists[channelNumber].Add(lviOMB);
                // Every row's flag and channel colour are reset first, so a row that is no longer
                // a duplicate stops blinking.
                lviOMB.DuplicateChannel = false;
                lviOMB.BackColorChannel = Color.Empty;
            }
            bool foundDuplicate = false;
            foreach (List<ListViewItemOMB> list in channelLists)
            {
                // Example: routers on channels 3, 3 and 5 leave two items in bucket 3, so both are
                // flagged and the timer starts; the one on 5 stays unflagged.
                if (list.Count > 1)
                {
                    foundDuplicate = true;
                    foreach (ListViewItemOMB lviOMB in list)
                        lviOMB.DuplicateChannel = true;                    
                }
            }
            if (foundDuplicate)
                timer.Start();
            else
                timer.Stop();
        }
        /// <summary>
        /// Does a cabletest for the the next OMB in the queue
        /// </summary>
        private void DoNextCableTest()
        {
            bool nextStarted = false;
            // Routers at the head whose status is no longer waiting are dropped, so a router whose
            // test has finished is skipped. The first one still waiting gets the finish handler
            // and its test is started.
            while (ombsWaitingForCableTest.Count > 0)
            {
                EldaTor.DeviceRouter omb = ombsWaitingForCableTest[0];
                if (omb.Status == EldaTor.Device.Stati.waiting_for_cabletest)
                {
                    // Subscribed just before the test starts and unsubscribed in
                    // omb_CableTestFinished, so a router queued again in a later run does not
                    // collect a second handler.
                    omb.CableTestFinishedEvent += new EldaTor.EldaTorActionEventHandler(omb_CableTestFinished);
                    omb.cableTest();
                    nextStarted = true;
                    break;
                }
                else
                {
                    ombsWaitingForCableTest.RemoveAt(0);
                }
            }
            // The queue is empty, so the run is over: the main form's items and shutdown are
            // released, and the collected lines are shown in one message box if any were written.
            if (!nextStarted)
            {
                this.DordaDex.CheckEnableDisableItems(true);
                this.DordaDex.PreventOrAllowShutdown(false);
                if (cableTestMessage.Length > 0)
                    MessageBox.Show(cableTestMessage.ToString());
            }

        }
        /// <summary>
        /// Creates specific OMB-ListviewItems
        /// </summary>
        /// <param name="device">Device to create GUI item</param>
        /// <returns>OMB-ListviewItem</returns>
        protected override ListViewItemBase MakeListViewItem(GuiDevice device)
        {
            return new ListViewItemOMB(device,null);
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            // Each tick inverts the phase, so flagged channel cells alternate between red and the
            // window colour every timer interval (300 ms as set in InitializeComponent).
            if(this.currentColor==SystemColors.Window)
                this.currentColor=Color.Red;
            else
                this.currentColor=SystemColors.Window;
            foreach(ListViewItemOMB lviOMB in this.Items)
            {
                if(lviOMB.DuplicateChannel)
                    lviOMB.BackColorChannel=currentColor;
            }
        }
        internal override void AddDevice(GuiDevice device)
        {
            base.AddDevice(device);
            // Re-evaluates duplicates after the base class adds the row, so a newly added router
            // on a used channel starts blinking at once.
            this.CheckDuplicateChannels();
        }
        /// <summary>
        /// OMBs cable test
        /// </summary>
        internal void Cabletest()
        {
            // Items are disabled before the queue is built; DoNextCableTest re-enables them when
            // the last router has finished.
            this.DordaDex.CheckEnableDisableItems(false);
            this.ombsWaitingForCableTest.Clear();
            this.cableTestMessage = new StringBuilder();
            // Every selected router is marked waiting before the first test starts, so
            // DoNextCableTest can tell queued routers from finished ones by their status.
            foreach (EldaTor.DeviceRouter omb in SelectedDevices)
            {
                omb.Status = EldaTor.Device.Stati.waiting_for_cabletest;
                this.ombsWaitingForCableTest.Add(omb);
            }
            DoNextCableTest();
            StartProgress(this.SelectedItems);
            this.DordaDex.PreventOrAllowShutdown(true);
        }
        /// <summary>
        /// Changes the channel number of an OMB
        /// </summary>
        internal void ChangeChannel()
        {
            // Only a router in normal status can have its channel changed; otherwise the call does
            // nothing.
            if (((GuiNetworkDevice)this.SelectedItems[0].Tag)._device.Status != EldaTor.Device.Stati.normal)
                return;
            DialogChangeChannel dialog = new DialogChangeChannel((GuiNetworkDevice)this.SelectedItems[0].Tag);

            Rectangle boundSubitem = this.BoundsOfSubItem(this.SelectedIndices[0], 5);
            // Centres the dialog on the top-left corner of subitem 5 of the first selected row,
            // converted to screen coordinates.
            Point p = new Point(boundSubitem.Left-dialog.Width/2,boundSubitem.Top-dialog.Height/2);
            dialog.Location = this.PointToScreen(p);

            dialog.ShowDialog();

            ((GuiNetworkDevice)this.SelectedItems[0].Tag).Channel = dialog.SelectedChannelNumber;
            // The number chosen in the dialog is written back after it closes and duplicates are
            // re-checked, which starts or stops the blinking.
            this.CheckDuplicateChannels();
        }
        /// <summary>
        /// Change Options of OMB (Channel and Option7)
        /// </summary>
        internal void EditOptions()
        {
            OMB2OptionsForm oboform = new OMB2OptionsForm((GuiNetworkDevice)this.SelectedItems[0].Tag);
            oboform.ShowDialog();
        }
        /// <summary>
        /// En- or Disable Menuitems
        /// </summary>
        internal bool EnableDisableMenuItems(bool firmwareInitialized,
                                       ToolStripMenuItem mnuCabletest,
                                       ToolStripMenuItem mnuNetworkupdate,
                                       ToolStripMenuItem mnuUpgradeFirmware,
                                       ToolStripMenuItem mnuChangeChannel,
                                       ToolStripMenuItem mnuOptions,
                                       ToolStripMenuItem mnuCancel)
        {
            // Firmware and network update entries are only shown once firmware versions are known;
            // they can still be enabled while hidden.
            mnuUpgradeFirmware.Visible = firmwareInitialized;
            mnuNetworkupdate.Visible = firmwareInitialized;

            bool selectedCommunicate = this.SelectedItems.Count > 0;
            bool selectedSingle = this.SelectedItems.Count == 1;
            bool onlyNormal = true;
            bool yougotHandheld = false;
            bool foundUpdatableDevice = false;

            // Any device in this list that is not in normal status disables cable test, firmware
            // upgrade, channel change and network update; the scan stops at the first such device.
            foreach (ListViewItem item in this.Items)
            {
                GuiDevice gDevice = (GuiDevice)item.Tag;
                if (gDevice._device.Status != EldaTor.Device.Stati.normal)
                {
                    selectedCommunicate = false;
                    selectedSingle = false;
                    onlyNormal = false;
                    break;
                }
                // foundUpdatableDevice is only written to the log below.
                if (gDevice._device.UpdateMode == EldaTor.Device.UpdateModes.Allowed)
                    foundUpdatableDevice = true;
            }
            if (selectedCommunicate)
            {
                foreach (ListViewItem item in this.Items)
                {
                    GuiDevice gDevice = (GuiDevice)item.Tag;
                    if (gDevice._device.Devicetype == EldaTor.Device.DeviceType.OMB)
                    {
                        selectedCommunicate &= !item.Selected;
                        onlyNormal = false;
                        break;
                    }
                }
                foreach (ListViewItem item in this.Items)
                {
                    GuiDevice gDevice = (GuiDevice)item.Tag;
                    if (gDevice._device is EldaTor.DeviceRouter)
                    {
                        yougotHandheld |= ((EldaTor.DeviceRouter)gDevice._device).OMNet11FWFileExists;
                    }
                }
            }
            AlroVo.ZalmetroLog.WriteLine("foundUpdatableDevice=" + foundUpdatableDevice);
            if (onlyNormal)
                onlyNormal = this.AllDevicesEnabled && this.DordaDex.LvHandhelds.AllNormalOrCommunicationError && this.DordaDex.LvOMRsOMTs.AllNormal;
            // Actions also need every row here enabled, every handheld in normal or
            // communication-error status and every OMR/OMT in normal status.
            selectedCommunicate &= this.AllDevicesEnabled && this.DordaDex.LvHandhelds.AllNormalOrCommunicationError && this.DordaDex.LvOMRsOMTs.AllNormal;
            selectedSingle &= this.AllDevicesEnabled && this.DordaDex.LvHandhelds.AllNormalOrCommunicationError && this.DordaDex.LvOMRsOMTs.AllNormal;

            mnuCabletest.Enabled = selectedCommunicate;
            mnuUpgradeFirmware.Enabled = selectedCommunicate;
            mnuNetworkupdate.Enabled = onlyNormal && this.Items.Count > 0;
            mnuChangeChannel.Enabled = selectedSingle;
            // Options needs exactly one selected row as well as the cable test conditions.
            mnuOptions.Enabled = selectedCommunicate && this.SelectedItems.Count == 1;
            if (mnuCancel != null)
                mnuCancel.Visible = false;

            // The return value decides whether the context menu opens at all; the options entry is
            // not part of it.
            return mnuCabletest.Enabled || mnuUpgradeFirmware.Enabled || mnuNetworkupdate.Enabled || mnuChangeChannel.Enabled;
        }

        internal override void RemoveDevice(int serialNumber)
        {
            base.RemoveDevice(serialNumber);
            // Re-checks duplicates, so removing one of two routers on the same channel stops the
            // other from blinking.
            this.CheckDuplicateChannels();
        }
        internal void SetReadOnly(bool onlyRead)
        {
            // While a cable test run still has routers queued, leaving read-only mode is refused,
            // so the rows stay disabled until the run ends.
            if (!onlyRead && this.ombsWaitingForCableTest.Count > 0)
                return;
            foreach(ListViewItemOMB lviOmb in this.Items)
            {
                lviOmb.OnlyRead=onlyRead;
                lviOmb.Enabled=!onlyRead;
            }
        }
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // Removes the tick handler added in the constructor when the window handle goes away.
            timer.Tick-=new EventHandler(timer_Tick);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp (e);
            // Only left clicks select a row or open the channel dialog; other buttons get only the
            // base handling.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            Point position = new Point(e.X, e.Y);
            ListViewItemOMB lviOMB = (ListViewItemOMB)this.GetItemAt(position.X, position.Y);

            if (lviOMB != null && lviOMB.Enabled)
            {
                lviOMB.Selected = true;
                // A click inside the channel cell of an enabled row opens the channel dialog for
                // that row.
                if (this.BoundsOfSubItem(lviOMB.Index, 6).Contains(position))
                {
                    this.ChangeChannel();
                }
            } 
        }

        private void omb_CableTestFinished(object sender, EldaTor.EldaTorActionEventArgs e)
        {
            // The finish event may arrive off the UI thread, so the call is re-posted to the
            // control's thread with the same arguments before any control is touched.
            if (this.InvokeRequired)
                this.BeginInvoke(new EldaTor.EldaTorActionEventHandler(omb_CableTestFinished), new object[] { sender, e });
            else
            {
                AlroVo.ZalmetroLog.WriteLine("omb_CableTestFinished");
                ((EldaTor.DeviceRouter)sender).CableTestFinishedEvent -= new EldaTor.EldaTorActionEventHandler(omb_CableTestFinished);
                string serial = "";
                if (sender is EldaTor.DeviceRouter)
                {
                    EldaTor.DeviceRouter omb = (EldaTor.DeviceRouter)sender;
                    serial = omb.Serialnumber.ToString();
                }

                StopProgress((EldaTor.Device)sender);
                // A null event argument selects the OmanGui_04 text and any other value
                // OmanGui_05; either way a line is appended and the next router is started.
                if (e == null)
                    this.cableTestMessage.AppendLine(String.Format(ResourcesLocalized.OmanGui_04, serial));
                else
                    this.cableTestMessage.AppendLine(String.Format(ResourcesLocalized.OmanGui_05, serial));
                DoNextCableTest();
            }
        }
        private void ctxMenuOMBs_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.ctxMenuOMBs.Hide();
            // Nothing runs unless the selected devices are all in normal status.
            if (!SelectedDevicesAreNormal)
                return;

            if (e.ClickedItem.Equals(this.ctxOMBsCabletest))
                this.Cabletest();
            else if (e.ClickedItem.Equals(this.ctxOMBsNetworkUpdate))
                UpgradeManager.NetworkUpdate();
            else if (e.ClickedItem.Equals(this.ctxOMBsUpgradeFirmware))
                UpgradeManager.UpgradeOmbs();
            else if (e.ClickedItem.Equals(this.ctxOMBsChangeChannel))
                this.ChangeChannel();
            else if (e.ClickedItem.Equals(this.ctxOMBsOptions))
                this.EditOptions();
        }

        private void ctxMenuOMBs_Opening(object sender, CancelEventArgs e)
        {
            // Recomputes the menu's enabled and visible entries on every open and cancels the open
            // when no action is enabled.
            e.Cancel = !this.EnableDisableMenuItems(this.DordaDex.FWVersionsAreInitialized, 
                                                    this.ctxOMBsCabletest,this.ctxOMBsNetworkUpdate, 
                                                    this.ctxOMBsUpgradeFirmware,this.ctxOMBsChangeChannel,
                                                    this.ctxOMBsOptions,this.ctxOMBsCancel);
        }
        #region Designer generated
        /// <summary>
        /// Creates the column headers, the context menu with its entries in display order and the
        /// blink timer with a 300 ms interval. It also wires the menu's Opening and ItemClicked
        /// handlers and attaches the menu to this list.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.chOptions = new System.Windows.Forms.ColumnHeader();
            this.chChannel = new System.Windows.Forms.ColumnHeader();
            this.ctxMenuOMBs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ctxOMBsUpgradeFirmware = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxOMBsCabletest = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxOMBsNetworkUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ctxOMBsChangeChannel = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxOMBsOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxOMBsCancel = new System.Windows.Forms.ToolStripMenuItem();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.ctxMenuOMBs.SuspendLayout();
            this.SuspendLayout();
            // 
            // chOptions
            // 
            this.chOptions.Text = "Options";
            // 
            // chChannel
            // 
            this.chChannel.Text = "Channel";
            this.chChannel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // ctxMenuOMBs
            // 
            this.ctxMenuOMBs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctxOMBsUpgradeFirmware,
            this.ctxOMBsCabletest,
            this.ctxOMBsNetworkUpdate,
            this.toolStripSeparator1,
            this.ctxOMBsChangeChannel,
            this.ctxOMBsOptions,
            this.ctxOMBsCancel});
            this.ctxMenuOMBs.Name = "ctxMenuOMBs";
            this.ctxMenuOMBs.Size = new System.Drawing.Size(172, 142);
            this.ctxMenuOMBs.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenuOMBs_Opening);
            this.ctxMenuOMBs.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ctxMenuOMBs_ItemClicked);
            // 
            // ctxOMBsUpgradeFirmware
            // 
            this.ctxOMBsUpgradeFirmware.Name = "ctxOMBsUpgradeFirmware";
            this.ctxOMBsUpgradeFirmware.Size = new System.Drawing.Size(171, 22);
            this.ctxOMBsUpgradeFirmware.Text = "Upgrade Firmware";
            // 
            // ctxOMBsCabletest
            // 
            this.ctxOMBsCabletest.Name = "ctxOMBsCabletest";
            this.ctxOMBsCabletest.Size = new System.Drawing.Size(171, 22);
            this.ctxOMBsCabletest.Text = "Cabletest";
            // 
            // ctxOMBsNetworkUpdate
            // 
            this.ctxOMBsNetworkUpdate.Name = "ctxOMBsNetworkUpdate";
            this.ctxOMBsNetworkUpdate.Size = new System.Drawing.Size(171, 22);
            this.ctxOMBsNetworkUpdate.Text = "Networkupdate";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(168, 6);
            // 
            // ctxOMBsChangeChannel
            // 
            this.ctxOMBsChangeChannel.Name = "ctxOMBsChangeChannel";
            this.ctxOMBsChangeChannel.Size = new System.Drawing.Size(171, 22);
            this.ctxOMBsChangeChannel.Text = "Change Channel";
            // 
            // ctxOMBsOptions
            // 
            this.ctxOMBsOptions.Name = "ctxOMBsOptions";
            this.ctxOMBsOptions.Size = new System.Drawing.Size(171, 22);
            this.ctxOMBsOptions.Text = "Settings";
            // 
            // ctxOMBsCancel
            // 
            this.ctxOMBsCancel.Name = "ctxOMBsCancel";
            this.ctxOMBsCancel.Size = new System.Drawing.Size(171, 22);
            this.ctxOMBsCancel.Text = "Cancel";
            // 
            // timer
            // 
            this.timer.Interval = 300;
            // 
            // ListviewOmbs
            // 
            this.ContextMenuStrip = this.ctxMenuOMBs;
            this.Controls.SetChildIndex(this.lblHeader, 0);
            this.ctxMenuOMBs.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
