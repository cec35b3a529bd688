using System;
using System.Windows.Forms;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Lists the firmware versions found in the firmware folder: the classic and network device
    /// images, the Sol archive and the Galvonia7 archive.
    /// </summary>
    public class AvailableFirmware : Form
    {
        public AvailableFirmware()
        {
            InitializeComponent();

            lock (ClassicFWUpdater._availableFirmwareVersions)
            {
                foreach (FirmwareVersion fw in ClassicFWUpdater._availableFirmwareVersions)
                    AddRow(fw._deviceType.ToString(), fw.ToString());
            }
            AddRow(ResourcesLocalized.SOL, HermesFWVersion.Version);
            AddRow("Galvonia7", EldaTor.EldaTor.getRubiconArchiveVersion());
        }

        private void AddRow(string deviceType, string version)
        {
            ListViewItem item = new ListViewItem(deviceType);
            item.SubItems.Add(String.IsNullOrEmpty(version) ? ResourcesLocalized.none : version);
            lvFirmware.Items.Add(item);
        }

        #region designer code

        private ListView lvFirmware;
        private ColumnHeader chDeviceType;
        private ColumnHeader chVersion;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lvFirmware = new System.Windows.Forms.ListView();
            this.chDeviceType = new System.Windows.Forms.ColumnHeader();
            this.chVersion = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // lvFirmware
            // 
            this.lvFirmware.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chDeviceType,
            this.chVersion});
            this.lvFirmware.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvFirmware.FullRowSelect = true;
            this.lvFirmware.Name = "lvFirmware";
            this.lvFirmware.TabIndex = 0;
            this.lvFirmware.View = System.Windows.Forms.View.Details;
            // 
            // chDeviceType
            // 
            this.chDeviceType.Text = "Device type";
            this.chDeviceType.Width = 150;
            // 
            // chVersion
            // 
            this.chVersion.Text = "Firmware";
            this.chVersion.Width = 400;
            // 
            // AvailableFirmware
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.lvFirmware);
            this.MinimizeBox = false;
            this.Name = "AvailableFirmware";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Available firmware";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
