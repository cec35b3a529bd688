/*
 * Asks the user what happened after an RS232 device stopped answering, naming the device's
 * localized type and its serial number. Continue maps the chosen radio button to a DialogResult,
 * and the exit button closes the dialog with Abort through its DialogResult property. The control
 * box is hidden, so these two buttons are the only ways out.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    public class DialogRS232CommunicationError : Form
    {
        private Label lblNotReachable;
        private Panel panel1;
        private RadioButton radioChanged;
        private RadioButton radioRemove;
        private RadioButton radioNoAction;
        private Button btnContinue;
        private Button btnAbort;

        private System.ComponentModel.IContainer components = null;

        public DialogRS232CommunicationError(EldaTor.Device device)
        {
            InitializeComponent();
            // The device type's ToString is used as a resource key; if GetObject finds nothing it
            // returns null, which String.Format renders as an empty string.
            this.lblNotReachable.Text = String.Format(ResourcesLocalized.rs232_not_reachable,
                ResourcesLocalized.ResourceManager.GetObject(device.Devicetype.ToString()), device.Serialnumber);
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            // The mapping is: still connected gives No, disconnected gives Yes, and another device
            // connected gives Retry.
            if (this.radioNoAction.Checked)
                this.DialogResult = DialogResult.No;
            else if (this.radioRemove.Checked)
                this.DialogResult = DialogResult.Yes;
            else
                this.DialogResult = DialogResult.Retry;
            this.Close();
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
            this.lblNotReachable = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radioChanged = new System.Windows.Forms.RadioButton();
            this.radioRemove = new System.Windows.Forms.RadioButton();
            this.radioNoAction = new System.Windows.Forms.RadioButton();
            this.btnContinue = new System.Windows.Forms.Button();
            this.btnAbort = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblNotReachable
            // 
            this.lblNotReachable.AutoSize = true;
            this.lblNotReachable.Location = new System.Drawing.Point(17, 16);
            this.lblNotReachable.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNotReachable.Name = "lblNotReachable";
            this.lblNotReachable.Size = new System.Drawing.Size(163, 17);
            this.lblNotReachable.TabIndex = 0;
            this.lblNotReachable.Text = "The x y is not reachable.";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.radioChanged);
            this.panel1.Controls.Add(this.radioRemove);
            this.panel1.Controls.Add(this.radioNoAction);
            this.panel1.Location = new System.Drawing.Point(20, 48);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(378, 110);
            this.panel1.TabIndex = 2;
            // 
            // radioChanged
            // 
            this.radioChanged.AutoSize = true;
            this.radioChanged.Location = new System.Drawing.Point(19, 71);
            this.radioChanged.Name = "radioChanged";
            this.radioChanged.Size = new System.Drawing.Size(236, 21);
            this.radioChanged.TabIndex = 2;
            this.radioChanged.Text = "I have connected another device.";
            this.radioChanged.UseVisualStyleBackColor = true;
            // 
            // radioRemove
            // 
            this.radioRemove.AutoSize = true;
            this.radioRemove.Location = new System.Drawing.Point(19, 43);
            this.radioRemove.Name = "radioRemove";
            this.radioRemove.Size = new System.Drawing.Size(225, 21);
            this.radioRemove.TabIndex = 1;
            this.radioRemove.Text = "I have disconnected the device.";
            this.radioRemove.UseVisualStyleBackColor = true;
            // 
            // radioNoAction
            // 
            this.radioNoAction.AutoSize = true;
            this.radioNoAction.Checked = true;
            this.radioNoAction.Location = new System.Drawing.Point(19, 15);
            this.radioNoAction.Name = "radioNoAction";
            this.radioNoAction.Size = new System.Drawing.Size(276, 21);
            this.radioNoAction.TabIndex = 0;
            this.radioNoAction.TabStop = true;
            this.radioNoAction.Text = "The device is still connected. Try again.";
            this.radioNoAction.UseVisualStyleBackColor = true;
            // 
            // btnContinue
            // 
            this.btnContinue.Location = new System.Drawing.Point(172, 175);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(101, 23);
            this.btnContinue.TabIndex = 3;
            this.btnContinue.Text = "Continue";
            this.btnContinue.UseVisualStyleBackColor = true;
            this.btnContinue.Click += new EventHandler(this.btnContinue_Click);
            // 
            // btnAbort
            // 
            this.btnAbort.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.btnAbort.Location = new System.Drawing.Point(306, 175);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(101, 23);
            this.btnAbort.TabIndex = 4;
            this.btnAbort.Text = "Exit DordaDex";
            this.btnAbort.UseVisualStyleBackColor = true;
            // 
            // DialogRS232CommunicationError
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(419, 215);
            this.AcceptButton = btnContinue;
            this.ControlBox = false;
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblNotReachable);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "DialogRS232CommunicationError";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RS232-Device is not reachable";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
