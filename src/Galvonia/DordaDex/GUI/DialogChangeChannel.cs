/*
 * Shows one button per channel returned by EldaTor.getAvailableChannels, laid out ten to a row.
 * The device's current channel is drawn in blue; other channels are white or yellow depending on
 * IsChannelAllowedWithinEuropeanUnion. Clicking a button records its number and closes the dialog,
 * and callers then read SelectedChannelNumber. If the dialog is closed without a click, that
 * property still holds the device's channel. The hidden btnChannel serves only as a template for
 * size and text alignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    public class DialogChangeChannel : Form
    {
        private Button btnChannel;
        /// <summary>
        /// Stays -1 until InitializeForm copies the device's channel into it.
        /// </summary>
        private int selectedChannel = -1;
        private Button selectedButton = null;

        private System.ComponentModel.IContainer components = null;

        public DialogChangeChannel(GuiNetworkDevice device)
        {
            InitializeComponent();

            InitializeForm(device);
        }

        private void InitializeForm(GuiNetworkDevice device)
        {
            this.Text += device.Serialnumber.ToString();

            selectedChannel = device.Channel;

            List<EldaTor.Channel> availablePhysicalChannels = EldaTor.EldaTor.getAvailableChannels();

            // Offsets the first button by its channel number so buttons line up by number. For
            // example, with a width of 30 and a first channel of 3, the first button starts at x =
            // 60. An empty channel list makes the [0] index throw.
            int x = (availablePhysicalChannels[0].ChannelNumber - 1) * btnChannel.Width;
            int y = 0;

            foreach (EldaTor.Channel physicalChannel in availablePhysicalChannels)
            {
                Button btnChan = new Button();
                btnChan.Bounds = new Rectangle(new Point(x, y), btnChannel.Size);
                btnChan.TextAlign = btnChannel.TextAlign;

                // set background of selected channel to blue
                if (physicalChannel.ChannelNumber == selectedChannel)
                {
                    btnChan.BackColor = Color.Blue;
                    btnChan.ForeColor = Color.White;
                    selectedButton = btnChan;
                }
                else
                {
                    SetBackgroundColorOfButton(btnChan, physicalChannel.ChannelNumber);
                }

                btnChan.Text = physicalChannel.ChannelNumber.ToString();
                btnChan.Click += new System.EventHandler(this.btn_Click);
                this.Controls.Add(btnChan);

                x += btnChannel.Width;
                // Wraps once x passes nine widths, which gives ten columns. With a width of 30, x
                // reaches 300 after the tenth button, so channels 1 to 10 fill the first row and
                // channel 11 starts the next.
                if (x > btnChannel.Width * 9)
                {
                    x = 0;
                    y += btnChannel.Height;
                }
            }

            // Sizes the client area to ten buttons wide and tall enough to include the last row.
            this.SetClientSizeCore(btnChannel.Width * 10, y + btnChannel.Height);
        }

        private void SetBackgroundColorOfButton(Button btn, int channelNumber)
        {
            btn.BackColor = EldaTor.Channel.IsChannelAllowedWithinEuropeanUnion(channelNumber) ? Color.White : Color.Yellow;
            btn.ForeColor = Color.Black;
        }

        private void btn_Click(object sender, EventArgs e)
        {
            if (selectedButton != null)
            {
                // Restores the previous selection's normal colour before the new button is
                // highlighted.
                SetBackgroundColorOfButton(selectedButton, selectedChannel);
            }
            selectedButton = (Button)sender;
            // The channel number is recovered from the button text, so that text must stay the
            // plain number set in InitializeForm.
            selectedChannel = int.Parse(selectedButton.Text);
            selectedButton.BackColor = Color.Blue;
            selectedButton.ForeColor = Color.White;
            this.Close();
        }

        internal int SelectedChannelNumber
        {
            get
            {
                return this.selectedChannel;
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
            this.btnChannel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnChannel
            // 
            this.btnChannel.BackColor = System.Drawing.Color.White;
            this.btnChannel.Location = new System.Drawing.Point(0, 0);
            this.btnChannel.Name = "btnChannel";
            this.btnChannel.Size = new System.Drawing.Size(30, 23);
            this.btnChannel.TabIndex = 0;
            this.btnChannel.Text = "65";
            this.btnChannel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnChannel.UseVisualStyleBackColor = false;
            this.btnChannel.Visible = false;
            // 
            // DialogChangeChannel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(294, 233);
            this.Controls.Add(this.btnChannel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogChangeChannel";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Channel of ";
            this.ResumeLayout(false);

        }
    }
}
