/*
 * Shows a device's status as key/value rows. While loading, a single "Loading..." row is shown
 * with a wait cursor; once the form is shown, a timer writes the current time into that row while
 * a StatusDownloader fetches the status. When the download finishes, its handler moves to the UI
 * thread, stops the timer and either closes the form on timeout or replaces the rows with the
 * downloaded pairs. statusDownloader being null means no download is in progress, which both
 * closing and late finish events check.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    public class StatusForm : System.Windows.Forms.Form
    {
        private Device _device = null;

        #region init

        private StatusDownloader statusDownloader = null;
        private DateTime startTime = DateTime.MinValue;

        public StatusForm(Device dev)
        {
            InitializeComponent();
            InitForm(dev);
        }

        private void InitForm(Device dev)
        {
            _device = dev;

            this.Text = _device.Devicetype + " " + _device.Serialnumber;
            lblCaption.Text = "Status";

            // The placeholder row gets a second column so loadTimer_Tick can write into
            // SubItems[1].
            ListViewItem loadingItem = new ListViewItem("Loading...");
            loadingItem.SubItems.Add("0");
            lvStatus.Items.Add(loadingItem);
            Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// <see cref="Form.OnClosing"/>
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            
            // Unsubscribing and clearing the field on close means a finish event that arrives
            // later is either not delivered or returns early at the null check.
            this.loadTimer.Stop();
            if (null != statusDownloader)
            {
                statusDownloader.StatusDownloadFinished -= new EldaTorActionEventHandler(statusDownloader_StatusDownloadFinished);
                statusDownloader.Abort();
                statusDownloader = null;
            }
        }
        protected override void  OnShown(EventArgs e)
        {
 	        base.OnShown(e);
            startTime = DateTime.Now;
            // The Tick handler is attached here rather than in InitializeComponent, so the timer
            // only starts once the form is visible.
            loadTimer.Tick += new EventHandler(loadTimer_Tick);
            loadTimer.Start();
            statusDownloader = new StatusDownloader(_device);
            statusDownloader.StatusDownloadFinished += new EldaTorActionEventHandler(statusDownloader_StatusDownloadFinished);
            statusDownloader.start();
        }

        private void loadTimer_Tick(object sender, EventArgs e)
        {
            // Relies on Items[0] still being the placeholder; this holds because the finish
            // handler stops the timer before clearing the list.
            lvStatus.Items[0].SubItems[1].Text = DateTime.Now.ToLongTimeString();
        }

        private void statusDownloader_StatusDownloadFinished(object sender, EldaTorActionEventArgs e)
        {
            // The finish event may arrive on a worker thread, so it re-posts itself to the UI
            // thread and returns.
            if (InvokeRequired)
            {
                BeginInvoke(new EldaTorActionEventHandler (statusDownloader_StatusDownloadFinished),sender, e);
                return;
            }

            // A null downloader means the form has closed or the result was already handled, so
            // the event is ignored.
            if (null == statusDownloader)
            {
                return;
            }

            loadTimer.Stop();

            // On timeout the form closes without showing anything; otherwise the placeholder is
            // cleared, and an empty Status leaves the list empty.
            if (EldaTorActionResult.Timeout == e.Result )
            {
                Close();
            }
            else
            {
                lvStatus.Items.Clear();
                if (0 < statusDownloader.Status.Count)
                {
                    foreach (KeyValuePair<string, string> keyValuePair in statusDownloader.Status)
                    {
                        ListViewItem item = new ListViewItem (keyValuePair.Key);
                        item.SubItems.Add(keyValuePair.Value);
                        lvStatus.Items.Add (item);
                    }
                }
            }

            // Cleared so a repeated finish event is ignored.
            statusDownloader = null;
            Cursor = Cursors.Default;
        }

        #endregion

        #region designer code

        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ListView lvStatus;
        private System.Windows.Forms.ColumnHeader chKey;
        private System.Windows.Forms.ColumnHeader chValue;
        private System.Windows.Forms.Timer loadTimer;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposing the components container also disposes loadTimer, which was created in it.
        /// </summary>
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusForm));
            this.lblCaption = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lvStatus = new System.Windows.Forms.ListView();
            this.chKey = new System.Windows.Forms.ColumnHeader();
            this.chValue = new System.Windows.Forms.ColumnHeader();
            this.loadTimer = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            resources.ApplyResources(this.lblCaption, "lblCaption");
            this.lblCaption.Name = "lblCaption";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnCancel);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lblCaption);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // lvStatus
            // 
            this.lvStatus.BackColor = System.Drawing.SystemColors.Control;
            this.lvStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chKey,
            this.chValue});
            resources.ApplyResources(this.lvStatus, "lvStatus");
            this.lvStatus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvStatus.Name = "lvStatus";
            this.lvStatus.UseCompatibleStateImageBehavior = false;
            this.lvStatus.View = System.Windows.Forms.View.Details;
            // 
            // chKey
            // 
            resources.ApplyResources(this.chKey, "chKey");
            // 
            // chValue
            // 
            resources.ApplyResources(this.chValue, "chValue");
            // 
            // StatusForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvStatus);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StatusForm";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
