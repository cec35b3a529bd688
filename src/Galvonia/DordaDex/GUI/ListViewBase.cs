using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlroVo;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Base class for all ListView classes
    /// </summary>
    class ListViewBase : ListView
    {
        // fonts
        protected static Font guiFont;

        // string formats
        protected static StringFormat sfCenter = new StringFormat();
        protected static StringFormat sfText = new StringFormat();

        // brushes
        protected static Brush brBackError = new SolidBrush(Color.Red); // error

        private UpgradeManager _upgradeManager;
        
        protected static Brush brBack = new SolidBrush(SystemColors.Window); // background
        protected static Brush brFore = new SolidBrush(SystemColors.WindowText); // foreground
        protected static Brush brForeDisabled = new SolidBrush(Color.Gray); // foreground if disabled

        protected static Brush brBackHigh = new SolidBrush(SystemColors.Highlight); // background highlight
        protected static Brush brForeHigh = new SolidBrush(SystemColors.HighlightText); // foreground highlight
        protected static Brush brForeHighDisabled = new SolidBrush(Color.GreenYellow); // foreground highlight if disabled

        private ColumnHeader chImage;       // image
        private ColumnHeader chType;        // product type
        private ColumnHeader chSerialNumber;// serial number
        private ColumnHeader chStatus;      // status
        protected ColumnHeader chVersion;     // version
        private ColumnHeader chProgress;    // progress bar

        protected ColumnHeader chAvailable;     // available version

        DordaDex zalmetroGui2 = null;

        List<int> columnLefts = new List<int>(); // left border of columns
        int indexProgressBarColumn = 0; // index of column for progress bar

        // do not recalculate while still within calculation
        bool duringColumnWidthCalculation = false;

        // keep width of first column
        int firstColumnWidth = 0;

        // label for disconnected text
        protected Label lblHeader = null;

        /// <summary>
        /// ctor
        /// </summary>
        internal ListViewBase()
        {
            // make the listview double buffered
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.StandardClick | ControlStyles.Selectable |
                          ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                          ControlStyles.CacheText | ControlStyles.OptimizedDoubleBuffer, true);

            // guiFont is static and shared by every list, so each new list replaces it with a 9 pt
            // font in its own font family. Anything that already holds the old Font object keeps
            // using that one.
            guiFont = new Font(this.Font.FontFamily.Name, 9F, FontStyle.Regular, GraphicsUnit.Point);

            //
            // string formats
            //

            // center format
            sfCenter.Alignment = StringAlignment.Center;
            sfCenter.LineAlignment = StringAlignment.Center;

            // text format
            sfText.Alignment = StringAlignment.Near; // left align
            sfText.LineAlignment = StringAlignment.Center; // centered vertically
            // Without NoWrap, long header or cell text would wrap into a second line inside the
            // fixed row height instead of being trimmed.
            sfText.FormatFlags |= StringFormatFlags.NoWrap;
            sfText.Trimming = StringTrimming.EllipsisCharacter;

            //
            // This call is required by the designer.
            InitializeComponent();

            //
            // initialize header label

            lblHeader = new Label();
            // The label uses the shared 9 pt font that the constructor has just set.
            lblHeader.Font = GuiFont;
            lblHeader.ForeColor = Color.Gray;
            lblHeader.Dock = DockStyle.Top;
            // The label is docked to the top inside the list, over the rows area, to show text
            // while no device is listed.
            this.Controls.Add(lblHeader);

            // This runs after InitializeComponent, so it captures the designer width of the image
            // column, 40 px. OnColumnWidthChanged later forces column 0 back to this value.
            firstColumnWidth = Columns[0].Width;
        }

        //
        // Properties
        //

        internal static Font GuiFont
        {
            get { return guiFont; }
        }

        internal static StringFormat SfCenter
        {
            get { return sfCenter; }
        }

        internal static StringFormat SfText
        {
            get { return sfText; }
        }

        internal static Brush BrBack
        {
            get { return brBack; }
        }

        internal static Brush BrBackError
        {
            get { return brBackError; }
        }
        
        internal static Brush BrFore
        {
            get { return brFore; }
        }

        internal static Brush BrForeDisabled
        {
            get { return brForeDisabled; }
        }

        internal static Brush BrBackHigh
        {
            get { return brBackHigh; }
        }

        internal static Brush BrForeHigh
        {
            get { return brForeHigh; }
        }

        internal static Brush BrForeHighDisabled
        {
            get { return brForeHighDisabled; }
        }

        #region calculate the width of the last column
        /// <summary>
        /// Make sure that the last column is as wide as the view (with scrollbar if necessary)
        /// </summary>
        private void CalculateColumns()
        {
            // In the designer there are no device items and no hosting form, so the recalculation
            // is skipped there.
            if (!this.DesignMode)
            {
                try
                {
                    // disable view update
                    BeginUpdate();

                    // clear the list
                    columnLefts.Clear();

                    // get the total column width [px]
                    int total = 0;				// total width of columns
                    int left = 0;				// left of next column

                    // sum up all columns
                    int n;
                    for (n = 0; n < Columns.Count; n++)
                    {
                        // save total width
                        total += Columns[n].Width;

                        // add left of next column, add increment
                        columnLefts.Add(left);
                        left += Columns[n].Width;
                    }

                    // difference between "total width" and "client rectangle"[px]
                    Rectangle cr = this.ClientRectangle;
                    // Only the last column in the Columns collection is stretched or shrunk, so
                    // that together the columns fill the client width exactly.
                    int delta = cr.Width;
                    if (total != delta)
                    {
                        // subtract last columns's width
                        total -= Columns[Columns.Count - 1].Width;

                        // Example: the other columns add up to 40+100+100+180+60+60 = 540 px. A
                        // 700 px client area gives the last column 160 px, while a 500 px one
                        // gives it 0 rather than a negative width.
                        if (delta < total) Columns[Columns.Count - 1].Width = 0;
                        else Columns[Columns.Count - 1].Width = delta - total;

                        // After this, total equals the client width, unless the other columns
                        // alone were already wider than it.
                        total += Columns[Columns.Count - 1].Width;
                    }

                    // restore drawing
                    EndUpdate();

                    // save index
                    indexProgressBarColumn = Columns.Count - 1;
                    // resume progress bars
                    foreach (ListViewItemBase item in Items) item.Resize();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        //
        // Properties
        //

        #region protected - AllDevices
        protected List<EldaTor.Device> AllDevices
        {
            get
            {
                List<EldaTor.Device> alldevs = new List<Device>();
                // Every item's Tag must be a GuiDevice, because the cast here throws otherwise.
                // The same rule applies to all the loops below that read Tag.
                foreach (ListViewItem lvitem in Items) alldevs.Add(((GuiDevice)lvitem.Tag)._device);
                return alldevs;
            }
        }
        #endregion

        #region protected - AllDevicesEnabled
        protected bool AllDevicesEnabled
        {
            get
            {
                // This reads the three lists held by the hosting form, so it depends on the form
                // being found and all three lists existing.
                return DordaDex.LvHandhelds.AllEnabled && DordaDex.LvOMBs.AllEnabled && DordaDex.LvOMRsOMTs.AllEnabled;
            }
        }
        #endregion

        #region protected - AllEnabled
        protected bool AllEnabled
        {
            get
            {
                bool result = true;
                foreach (ListViewItemBase lvItem in Items)
                    if (!lvItem.Enabled)
                    {
                        result = false;
                        break;
                    }
                return result;
            }
        }
        #endregion

        #region protected - DordaDex
        protected DordaDex DordaDex
        {
            get
            {
                // cache gui
                // if we cache zalmetroGUI right away it is NULL (when initializing)
                if (zalmetroGui2 == null) zalmetroGui2 = (DordaDex)FindForm();
                return zalmetroGui2;
            }
        }
        #endregion

        #region public - SelectedDevices
        public IList<EldaTor.Device> SelectedDevices
        {
            get
            {
                List<EldaTor.Device> selDevices = new List<Device>();
                foreach (ListViewItem lvItem in this.SelectedItems) selDevices.Add(((GuiDevice)lvItem.Tag)._device);
                return selDevices;
            }
        }

        #endregion

        #region public - Devices
        public IList<EldaTor.Device> Devices
        {
            get
            {
                List<EldaTor.Device> selDevices = new List<Device>();
                foreach (ListViewItem lvItem in this.Items) selDevices.Add(((GuiDevice)lvItem.Tag)._device);
                return selDevices;
            }
        }
        #endregion

        #region protected - AllSelectedDevicesAreNormal
        protected bool SelectedDevicesAreNormal
        {
            get
            {
                bool normal = true;
                foreach (Device device in SelectedDevices)
                {
                    if (device.Status != Device.Stati.normal)
                    {
                        normal = false;
                        break;
                    }
                }
                return normal;
            }
        }
        #endregion

        //
        // Methods
        //

#region get ListViewItem
        protected ListViewItemBase GetListViewItem(Device device)
        {
            ListViewItemBase lvItem = null;

            if (device != null)
            {
                foreach (ListViewItem i in Items)
                    if (device.Equals(((GuiDevice)i.Tag)._device))
                    {
                        lvItem = (ListViewItemBase)i;
                        break;
                    }
            }
            return lvItem;
        }
#endregion

#region Make new ListViewItem
        protected virtual ListViewItemBase MakeListViewItem(GuiDevice device) { return null; }
#endregion

#region Cleanup device
        protected virtual void CleanupDevice(ListViewItemBase lvItem) { }
#endregion

        #region all normal
        /// <summary> 
        /// check if all are normal 
        /// </summary> 
        internal bool AllNormal
        {
            get
            {
                bool normal = true;
                foreach (ListViewItem i in Items)
                {
                    GuiDevice device = (GuiDevice)i.Tag;
                    if (device._device.Status != Device.Stati.normal)
                    {
                        normal = false;
                        break;
                    }
                }
                return normal;
            }
        }
        #endregion

        #region all normal or communication error
        /// <summary> 
        /// check if all are normal or all have a communication error 
        /// </summary> 
        internal bool AllNormalOrCommunicationError
        {
            get
            {
                bool normal = true;
                foreach (ListViewItem i in Items)
                {
                    GuiDevice device = (GuiDevice)i.Tag;
                    // A communication error, a finished update and a pending success message all
                    // count as settled states here, alongside normal.
                    if (device._device.Status != Device.Stati.normal && 
                        device._device.Status != Device.Stati.communication_error &&
                        device._device.Status != Device.Stati.fwupgradefinished &&
                        device._device.Status != Device.Stati.successfullyUpdatedMessagebox)
                    {
                        normal = false;
                        break;
                    }
                }
                return normal;
            }
        }
        #endregion

        #region indexProgressBar
        internal int IndexOfProgressBar
        {
            get { return indexProgressBarColumn; }
        }
        #endregion

        #region FWUpdateInProgress
        /// <summary> 
        /// check if a FW update is in progress 
        /// </summary> 
        internal bool FWUpdateInProgress
        {
            get
            {
                bool p = false;
                foreach (ListViewItem i in Items)
                {
                    GuiDevice device = (GuiDevice)i.Tag;
                    if (device._device.Status == Device.Stati.FW_updating)
                    {
                        p = true;
                        break;
                    }
                }
                return p;
            }
        }
        #endregion

        #region LeftOfProgressBar
        /// <summary> 
        /// the left border of the progress bar column 
        /// </summary> 
        internal int LeftOfProgressBar
        {
            // columnLefts is filled only by CalculateColumns, so this is valid only after a resize
            // or a column width change has run it at least once.
            get { return columnLefts[IndexOfProgressBar]; }
        }
        #endregion

        #region PreventsShutdown
        /// <summary>
        /// do any devices prevent the app from exiting
        /// e.g. is a firmware update in progress
        /// </summary>
        /// <returns>true if app cant exit</returns>
        internal bool PreventsShutdown
        {
            get
            {
                bool preventsShutdown = false;
                foreach (Device d in AllDevices)
                {
                    if (d.PreventsShutdown)
                    {
                        preventsShutdown = true;
                        break;
                    }
                }
                return preventsShutdown;
            }
        }
        #endregion

        #region AddDevice
        /// <summary> 
        /// adds a device 
        /// overwritten in derived class 
        /// </summary> 
        internal virtual void AddDevice(GuiDevice device)
        {
            ZalmetroLog.WriteLine(GetType().Name + ": AddDevice " + device.Serialnumber);
            // Any added device hides the empty-list label. RemoveDevice shows it again only when
            // no rows are left.
            this.lblHeader.Visible = false;
            ListViewItemBase lvItem = null;
            // Existing rows are matched with Device.Equals, so adding a device that is already
            // listed refreshes its row instead of adding a duplicate.
            lvItem = GetListViewItem(device._device); // do we already know this device
            if (lvItem == null) // new device
            {
                ZalmetroLog.WriteLine("Add ListViewItem for device " + device.Serialnumber);
                // The base MakeListViewItem returns null, so derived lists must override it to
                // produce a real item.
                lvItem = MakeListViewItem(device);
                Items.Add(lvItem);
            }
            else
            {
                lvItem.RefreshDevice(device._device);
                this.Invalidate(lvItem.Bounds);
            }
        }
        #endregion

        #region boundsOfProgressBar
        /// <summary> 
        /// bounding rectangle of progress bar in item at index 
        /// </summary> 
        /// <param name="index">index of item</param> 
        /// <returns>bounding rectangle</returns> 
        internal Rectangle BoundsOfProgressBar(int index)
        {
            return BoundsOfSubItem(index, Columns.Count - 1);
        }
        #endregion

        #region boundsOfSubItem
        /// <summary> 
        /// bounding rectangle of subitem in item sepcified by indexItem, indexSubItem 
        /// </summary> 
        internal Rectangle BoundsOfSubItem(int indexItem, int indexSubItem)
        {
            // The left edge comes from columnLefts, which is in collection order, and the width
            // comes from the column itself. Both reflect the state at the last CalculateColumns
            // call.
            return new Rectangle(columnLefts[indexSubItem], Items[indexItem].Bounds.Top,
                Columns[indexSubItem].Width, Items[indexItem].Bounds.Height);
        }
        #endregion

        #region  enable / disable
        /// <summary>
        /// enable all listview items (makes text grey)
        /// </summary>
        /// <param name="enable">true for enable all</param>
        internal virtual void EnableItems(bool enable)
        {
            foreach (ListViewItemBase item in Items) item.Enabled = enable;
        }
        #endregion

        #region refresh single progress bar
        internal void RefreshProgress(Device device)
        {
            ListViewItemBase lvItem = GetListViewItem(device);
            if (lvItem != null) lvItem.RefreshProgress(false);
        }
        #endregion

        #region refresh all
        /// <summary> 
        /// logs a request for a full refresh 
        /// </summary> 
        internal void RefreshView()
        {
            ZalmetroLog.WriteLine("!!! FULL REFRESH");
        }
        
        #endregion
        #region refresh
        /// Handler: device was changed
        internal void RefreshView(Device device)
        {
            ListViewItemBase lvItem = GetListViewItem(device); // get listviewitem of this device
            if (lvItem != null)
            {
                lvItem.RefreshDevice(device); // refresh item

                // A device that is waiting for a firmware update gets its progress bar shown as
                // soon as its row refreshes, before the update itself starts.
                if (device.Status == Device.Stati.waiting_for_firmware_update)
                    // when waiting for FW update, begin progress bar
                    StartProgress(new ListViewItem[] { lvItem });
            }
        }
        #endregion

        #region remove device
        /// <summary>
        /// removes an existing item if its serialnumber matches
        /// </summary>
        /// <param name="serialNumber">the device serialnumber</param>
        internal virtual void RemoveDevice(int serialNumber)
        {
            ZalmetroLog.WriteLine("xxx Want to remove Device with serial-number " + 
                              serialNumber);
            // Removing a row moves the rows below it, so every other item that shows a progress
            // bar has it refreshed to follow its row's new bounds.
            foreach (ListViewItemBase lvItem in Items)
                if (((GuiDevice)lvItem.Tag).Serialnumber == serialNumber)
                {
                    ZalmetroLog.WriteLine("Remove ListViewItem for " + serialNumber + " from ListView");
                    // remove progress bar
                    lvItem.HideProgress();

                    CleanupDevice(lvItem);
                    lvItem.Remove();

                    // Turning off CheckAlive for a removed device of this type stops alive checks
                    // for a device that no longer has a row.
                    if (((GuiDevice)lvItem.Tag)._device is DeviceHermes)
                        ((DeviceHermes)(((GuiDevice)lvItem.Tag)._device)).CheckAlive = false;
                }
                else if (lvItem.HasProgress) RefreshProgress(((GuiDevice)lvItem.Tag)._device);
            // The header label is shown only when the list is empty.
            lblHeader.Visible = Items.Count == 0;
        }
        #endregion

        #region start progress
        /// <summary> 
        /// start progress for device 
        /// </summary> 
        internal void StartProgress(Device device)
        {
            // get item with device
            ListViewItemBase lvItem = GetListViewItem(device);
            if (lvItem != null)
            {
                // show progress bar
                lvItem.ShowProgress(DordaDexProgressType.Percent);
                // refresh
                RefreshView(device);
            }
        }

        /// <summary>
        /// This is static because it acts only on the items passed in, which lets callers start
        /// progress for rows of any list.
        /// </summary>
        internal static void StartProgress(IList items)
        {
            StartProgress(items, DordaDexProgressType.Percent);
        }
        internal static void StartProgress(IList items, DordaDexProgressType progressType)
        {
            foreach (ListViewItemBase lvItem in items) lvItem.ShowProgress(progressType);
        }
        #endregion

        #region stop progress
        /// <summary> 
        /// stop progress for device 
        /// </summary> 
        internal void StopProgress(Device device)
        {
            // get item with device
            ListViewItemBase lvItem = GetListViewItem(device);
            if (lvItem != null)
                // hide progress bar
                lvItem.HideProgress();
        }
        internal void StopProgress()
        {
            foreach (ListViewItemBase lvItem in SelectedItems)
            {
                lvItem.HideProgress();
                
                // After the bar is hidden, the row is redrawn from its device so the progress
                // column shows the device data again.
                lvItem.RefreshDevice(lvItem.Device);
            }
        }
        #endregion

        #region overridden stuff
        /// <summary>
        /// called before the width of a column is changed
        /// we dont want to get changed!!!
        /// </summary>
        /// <param name="e"></param>
        protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e)
        {
            try
            {
                // The image column has a fixed width, so dragging its border is cancelled.
                if (e.ColumnIndex == 0) // cancel change
                {
                    e.Cancel = true;
                }
                else
                {
                    base.OnColumnWidthChanging(e);
                    
                    // CalculateColumns sets Width on the last column, which raises these width
                    // events again. The flag stops that recursion.
                    if (!duringColumnWidthCalculation) // not within calculation
                    {
                        duringColumnWidthCalculation = true;
                        // the column header width changed
                        // calculate the last columns's width, then...
                        CalculateColumns();
                        // ...redraw
                        this.Refresh();
                        duringColumnWidthCalculation = false;
                    }
                }
            }
            catch (Exception error)
            {
                ZalmetroLog.WriteLine(error.ToString());
            }
        }

        /// <summary>
        /// called when the width of a column is changed
        /// the first column keeps its width
        /// </summary>
        /// <param name="e"></param>
        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            try
            {
                // if column headers are invisible, the width of the first column can be changed by the user
                if (e.ColumnIndex == 0 && Columns[0].Width != firstColumnWidth) 
                    Columns[0].Width = firstColumnWidth;
                
                if (!duringColumnWidthCalculation) // not within calculation
                {
                    duringColumnWidthCalculation = true;
                    // the column header width changed
                    // calculate the last columns's width, then...
                    CalculateColumns();
                    // ...redraw
                    this.Refresh();
                    duringColumnWidthCalculation = false;
                }
            }
            catch (Exception error)
            {
                ZalmetroLog.WriteLine(error.ToString());
            }
            // The base event is raised only after the widths have been corrected.
            base.OnColumnWidthChanged(e);
        }

        /// <summary>
        /// draws the column header with background and text
        /// </summary>
        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            // The base call comes first, and the background and text are then drawn over it with
            // the shared font and brushes.
            base.OnDrawColumnHeader(e);
            try
            {
                // draw background
                e.DrawBackground();

                // add text
                if (Columns[e.ColumnIndex].TextAlign == HorizontalAlignment.Center)
                    e.Graphics.DrawString(Columns[e.ColumnIndex].Text, guiFont, brFore, e.Bounds, sfCenter);
                else
                    e.Graphics.DrawString(Columns[e.ColumnIndex].Text, guiFont, brFore, e.Bounds, sfText);

            }
            catch (Exception error)
            {
                ZalmetroLog.WriteLine(error.ToString());
            }
        }

        /// <summary>
        /// the listviewitem draws itself
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            try
            {
                ((ListViewItemBase)e.Item).Draw(this, e); // draw listview item
            }
            catch (Exception error)
            {
                ZalmetroLog.WriteLine(error.ToString());
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            try
            {
                CalculateColumns(); // adjust liatview columns
                // RedrawItems needs a valid index range, so an empty list skips it. 0..Count-1
                // covers every row.
                if (Items.Count > 0)
                {
                    // adjust progressbar in ListView items
                    foreach (ListViewItemBase lvItem in Items)
                        lvItem.RefreshProgress(true);
                    // Every row's progress bar is repositioned first, so the redraw shows the bars
                    // at their new places.
                    this.Invalidate(); // refresh
                    RedrawItems(0, Items.Count - 1, false);
                }
            }
            catch (Exception error)
            {
                ZalmetroLog.WriteLine(error.ToString());
            }
        }

        public UpgradeManager UpgradeManager
        {
            get { return _upgradeManager; }
            set { _upgradeManager = value; }
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            chImage = new ColumnHeader();
            chType = new ColumnHeader();
            chSerialNumber = new ColumnHeader();
            chStatus = new ColumnHeader();
            chVersion = new ColumnHeader();
            chProgress = new ColumnHeader();
            chAvailable = new ColumnHeader();
            this.SuspendLayout();
            // chImage
            // 
            chImage.Text = "";
            chImage.Width = 40;
            // 
            // chType
            // 
            chType.Text = "Type";
            chType.Width = 100;
            // 
            // chSerialNumber
            // 
            chSerialNumber.Text = "Serial Number";
            chSerialNumber.Width = 100;
            // 
            // chStatus
            // 
            chStatus.Text = "Status";
            chStatus.Width = 180;
            // 
            // chVersion
            // 
            chVersion.Text = "Version / OMNet";
            // 
            // chProgress
            // 
            chProgress.Text = "Progress";
            chProgress.Width = 140;
            // 
            // chAvailable
            // 
            chAvailable.DisplayIndex = 5;
            chAvailable.Text = "Available / OMNet";
            // 
            // Columns
            // 
            Columns.AddRange(
                new ColumnHeader[]
                    {chImage, chType, chSerialNumber, chStatus, chVersion, chAvailable, chProgress});
            this.Dock = DockStyle.Fill;
            this.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((0)));
            this.FullRowSelect = true;
            this.GridLines = true;
            this.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.HideSelection = false;
            this.OwnerDraw = true;
            this.UseCompatibleStateImageBehavior = false;
            this.View = View.Details;
            this.ResumeLayout(false);

        }

        #endregion
        
    }
}
