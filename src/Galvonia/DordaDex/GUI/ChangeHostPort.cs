using System;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Edits the host name and port the handhelds connect to. OK closes the dialog only with a
    /// valid port; an empty or invalid one is refused with a message.
    /// </summary>
    public class ChangeHostPort : Form
    {
        private Label lblHostName;
        private TextBox tbHostName;
        private Label lblHostPort;
        private TextBox tbHostPort;
        private Button btnOK;
        private Button btnCancel;

        private int newHostPort;

        private System.ComponentModel.IContainer components = null;

        public ChangeHostPort(string hostName, int hostPort)
        {
            InitializeComponent();

            tbHostName.Text = hostName;
            tbHostPort.Text = hostPort.ToString();
            newHostPort = hostPort;
        }

        internal string NewHostName
        {
            get { return tbHostName.Text.Trim(); }
        }

        internal int NewHostPort
        {
            get { return newHostPort; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int port;
            if (!Int32.TryParse(tbHostPort.Text.Trim(), out port))
                MessageBox.Show(ResourcesLocalized.port_invalid1, ResourcesLocalized.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else if (!HostPort.CheckValidity(port))
                MessageBox.Show(String.Format(ResourcesLocalized.port_invalid2, HostPort.MinPort, HostPort.MaxPort), ResourcesLocalized.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                newHostPort = port;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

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
            this.lblHostName = new System.Windows.Forms.Label();
            this.tbHostName = new System.Windows.Forms.TextBox();
            this.lblHostPort = new System.Windows.Forms.Label();
            this.tbHostPort = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblHostName
            // 
            this.lblHostName.AutoSize = true;
            this.lblHostName.Location = new System.Drawing.Point(12, 15);
            this.lblHostName.Name = "lblHostName";
            this.lblHostName.Text = "Host name:";
            // 
            // tbHostName
            // 
            this.tbHostName.Location = new System.Drawing.Point(90, 12);
            this.tbHostName.Name = "tbHostName";
            this.tbHostName.Size = new System.Drawing.Size(182, 20);
            this.tbHostName.TabIndex = 0;
            // 
            // lblHostPort
            // 
            this.lblHostPort.AutoSize = true;
            this.lblHostPort.Location = new System.Drawing.Point(12, 41);
            this.lblHostPort.Name = "lblHostPort";
            this.lblHostPort.Text = "Port:";
            // 
            // tbHostPort
            // 
            this.tbHostPort.Location = new System.Drawing.Point(90, 38);
            this.tbHostPort.Name = "tbHostPort";
            this.tbHostPort.Size = new System.Drawing.Size(60, 20);
            this.tbHostPort.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(116, 70);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(197, 70);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ChangeHostPort
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 105);
            this.Controls.Add(this.lblHostName);
            this.Controls.Add(this.tbHostName);
            this.Controls.Add(this.lblHostPort);
            this.Controls.Add(this.tbHostPort);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeHostPort";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Host and port";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
