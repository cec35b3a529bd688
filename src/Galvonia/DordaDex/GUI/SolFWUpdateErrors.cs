using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Galvonia.DordaDex.GUI
{
    public class SolFWUpdateErrors : System.Windows.Forms.Form
    {
        private System.Windows.Forms.FlowLayoutPanel flowErrors;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SolFWUpdateErrors()
        {
            InitializeComponent();
        }

        internal void Add(EldaTor.DeviceHermes device)
        {
            // Each box consists of two labels (of equal width) stacked on top of each other:
            // One label containing the SOL S/N, and another containing the error message.
            // The label with the SOL S/N has fixed height, while the other label can grow in height (starting with 1 line).
            // The reason for this is that the fixed height label always remains in the upper part also when the error message
            // grows to more than one line.

            Panel panelError = new Panel();
            panelError.BorderStyle = BorderStyle.FixedSingle;
            // Tag holds the device for the replacement lookup below.
            panelError.Tag = device;
            panelError.Width = flowErrors.ClientSize.Width;

            // Error box header
            Label labelDeviceSerialnumber = new Label();
            labelDeviceSerialnumber.AutoSize = false;
            labelDeviceSerialnumber.Dock = DockStyle.Top;
            labelDeviceSerialnumber.Text = ResourcesLocalized.SOL + " " + device.Serialnumber;
            labelDeviceSerialnumber.Font = new Font(labelDeviceSerialnumber.Font, FontStyle.Bold); // Bold
            panelError.Controls.Add(labelDeviceSerialnumber);

            // Errormessage label
            Label labelErrorMessage = new Label();
            labelErrorMessage.Top = labelDeviceSerialnumber.Bottom;
            labelErrorMessage.AutoSize = false;
            labelErrorMessage.Dock = DockStyle.Bottom;
            labelErrorMessage.Text = device.FWUpdateErrorMessage;
            if (string.IsNullOrEmpty(labelErrorMessage.Text))
                labelErrorMessage.Text = ResourcesLocalized.sol_waiting_for_fw_update_failed_message;
            
            // Compute how large the err message label must be for the text to fit
            Graphics g = labelErrorMessage.CreateGraphics();
            // Measures at the panel's client width, the width the bottom-docked label fills, so
            // the wrapping matches the label's.
            SizeF sizef = g.MeasureString(labelErrorMessage.Text, labelErrorMessage.Font, panelError.ClientSize.Width);
            // The measured height is truncated and 10 is added, e.g. 26.4 becomes 36.
            labelErrorMessage.Height = (int)(sizef.Height) + 10; // Add some space on the heigth

            // Finally expand the whole error panel box: box header and err message label
            panelError.Height = labelDeviceSerialnumber.Height + labelErrorMessage.Height;

            // Add the err message to the box
            panelError.Controls.Add(labelErrorMessage);

            // If a box for the Sol already exist, delete it
            foreach (Panel control in flowErrors.Controls)
            {
                // Matches boxes by Equals on the stored device, so a newer report for the same
                // device replaces its box. Every control in flowErrors must be a Panel with a
                // non-null Tag, or this loop throws.
                if (control.Tag.Equals(device))
                {
                    flowErrors.Controls.Remove(control);
                    // Stops after the first match; at most one box per device exists, because each
                    // Add removes the old box before adding.
                    break;
                }

            }
            // Finally add the ready done box with errors to a scrollable panel.
            flowErrors.Controls.Add(panelError);
            
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowErrors = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flowErrors
            // 
            this.flowErrors.AutoScroll = true;
            this.flowErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowErrors.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowErrors.Location = new System.Drawing.Point(0, 0);
            this.flowErrors.Name = "flowErrors";
            this.flowErrors.Size = new System.Drawing.Size(388, 491);
            this.flowErrors.TabIndex = 0;
            this.flowErrors.WrapContents = false;
            // 
            // SolFWUpdateErrors
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(388, 491);
            this.Controls.Add(this.flowErrors);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SolFWUpdateErrors";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Sol-FW-Update Errors";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion
    }
}
