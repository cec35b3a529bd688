using System;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Shows what a base station reports about itself and sends it a new licence key. A key is
    /// sent only when its checksum is right and the device accepts it.
    /// </summary>
    public class OMB2OptionsForm : Form
    {
        private GuiNetworkDevice _device;

        public OMB2OptionsForm(GuiNetworkDevice device)
        {
            InitializeComponent();
            _device = device;
            this.Text += _device.Serialnumber.ToString();
            lblInfo.Text = "Internal ID: " + _device.InternalId + Environment.NewLine
                         + "Max. number of child devices: " + _device.MaxNumberOfChildDevices + Environment.NewLine
                         + "Demo mode: " + (_device.DemoMode ? _device.DemoTime.ToString() : "-");
        }

        /// <summary>
        /// An empty key closes the dialog without sending anything. The device gets the 8 key
        /// bytes; the last 4 characters are the checksum.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string key = tbLicenseKey.Text = tbLicenseKey.Text.Trim().ToUpper();
            if (key.Length > 0)
            {
                if (!tbLicenseKey.ValidateLicenseKey() || !_device.isValidLicenseKey(key))
                {
                    MessageBox.Show("License number is invalid", ResourcesLocalized.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                _device.LicenseKey = tbLicenseKey.ToByteArray(key.Substring(0, 16));
                ((EldaTor.DeviceRouter)_device._device).downloadLicenceKey();
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #region designer code

        private Label lblInfo;
        private Label lblLicenseKey;
        private LicenseKeyTextBox tbLicenseKey;
        private Button btnOK;
        private Button btnCancel;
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
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblLicenseKey = new System.Windows.Forms.Label();
            this.tbLicenseKey = new Galvonia.DordaDex.GUI.LicenseKeyTextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(300, 48);
            // 
            // lblLicenseKey
            // 
            this.lblLicenseKey.AutoSize = true;
            this.lblLicenseKey.Location = new System.Drawing.Point(12, 68);
            this.lblLicenseKey.Name = "lblLicenseKey";
            this.lblLicenseKey.Text = "Licence key:";
            // 
            // tbLicenseKey
            // 
            this.tbLicenseKey.Location = new System.Drawing.Point(100, 65);
            this.tbLicenseKey.MaxLength = 20;
            this.tbLicenseKey.Name = "tbLicenseKey";
            this.tbLicenseKey.Size = new System.Drawing.Size(190, 20);
            this.tbLicenseKey.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(156, 100);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(237, 100);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // OMB2OptionsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(324, 135);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblLicenseKey);
            this.Controls.Add(this.tbLicenseKey);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OMB2OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options of OMB ";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
