using System;
using System.Windows.Forms;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Reads a handheld's setup when shown, lets the user edit it through SetupFormDeviceConfig
    /// and writes it back. Without a handheld it only shows the defaults.
    /// </summary>
    public class SetupForm : Form
    {
        private DeviceHermes _device;
        private SetupFormDeviceConfig _config;

        public SetupForm(DeviceHermes device)
        {
            InitializeComponent();
            _device = device;
            btnClose.Text = ResourcesLocalized.setup_close;
            if (_device == null)
            {
                pgSetup.SelectedObject = new SetupFormDeviceConfig();
                pgSetup.Enabled = false;
                lblState.Text = ResourcesLocalized.setup_no_edit;
            }
            else
            {
                this.Text = String.Format(ResourcesLocalized.setup_parameters, _device.Serialnumber);
                lblState.Text = ResourcesLocalized.downloading_setup;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_device != null)
            {
                Cursor = Cursors.WaitCursor;
                _device.HermesSetupDownloadFinishedEvent += device_HermesSetupDownloadFinished;
                _device.RequestFHermesSetup2();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_device != null)
                _device.HermesSetupDownloadFinishedEvent -= device_HermesSetupDownloadFinished;
        }

        private void device_HermesSetupDownloadFinished(object sender, EldaTorActionEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EldaTorActionEventHandler(device_HermesSetupDownloadFinished), sender, e);
                return;
            }
            _device.HermesSetupDownloadFinishedEvent -= device_HermesSetupDownloadFinished;
            Cursor = Cursors.Default;
            if (e.Result != EldaTorActionResult.Okay || _device.SolSetup == null)
            {
                lblState.Text = ResourcesLocalized.setup_no_edit + " (" + e.Result + ")";
                return;
            }
            try
            {
                _config = new SetupFormDeviceConfig(_device.SolSetup);
            }
            catch (FormatException ex)
            {
                lblState.Text = ResourcesLocalized.setup_no_edit + " " + ex.Message;
                return;
            }
            pgSetup.SelectedObject = _config;
            lblState.Text = ResourcesLocalized.ready_for_editing;
        }

        private void pgSetup_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            string message;
            int nrErrors;
            bool valid = _config.IsValidSettings(out message, out nrErrors);
            btnSave.Enabled = _config.IsChanged && valid;
            lblState.Text = valid ? ResourcesLocalized.setup_can_save : ResourcesLocalized.setup_errors + " " + message.Trim();
        }

        /// <summary>
        /// The edited entries are copied into the setup read from the handheld, so its other lines
        /// are written back unchanged.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string message;
            int nrErrors;
            if (!_config.IsValidSettings(out message, out nrErrors))
            {
                MessageBox.Show(ResourcesLocalized.setup_no_save + Environment.NewLine + message.Trim(), ResourcesLocalized.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            HermesSetup edited = _config.WriteToHermesSetup();
            foreach (HermesSetup.HermesSetupEntryTypes entry in Enum.GetValues(typeof(HermesSetup.HermesSetupEntryTypes)))
                _device.SolSetup.SetSetupValue(entry, edited.GetSetupValue(entry));
            _device.WriteHermesSetup();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #region designer code

        private PropertyGrid pgSetup;
        private Label lblState;
        private Button btnSave;
        private Button btnClose;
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
            this.pgSetup = new System.Windows.Forms.PropertyGrid();
            this.lblState = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pgSetup
            // 
            this.pgSetup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pgSetup.Location = new System.Drawing.Point(0, 0);
            this.pgSetup.Name = "pgSetup";
            this.pgSetup.Size = new System.Drawing.Size(384, 400);
            this.pgSetup.TabIndex = 0;
            this.pgSetup.ToolbarVisible = false;
            this.pgSetup.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgSetup_PropertyValueChanged);
            // 
            // lblState
            // 
            this.lblState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblState.Location = new System.Drawing.Point(8, 406);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(368, 32);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(216, 442);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(297, 442);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // SetupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(384, 477);
            this.Controls.Add(this.pgSetup);
            this.Controls.Add(this.lblState);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnClose);
            this.MinimizeBox = false;
            this.Name = "SetupForm";
            this.ShowInTaskbar = false;
            this.Text = "Setup";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
