/*
 * Shows the full text of a file in a read-only, unwrapped, scrollable text box, and appends the
 * device type to the window title.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    public class DialogReleaseNotes : Form
    {
        private TextBox tbReleaseNotes;

        private System.ComponentModel.IContainer components = null;

        public DialogReleaseNotes(string deviceType, string path)
        {
            InitializeComponent();

            this.Text += deviceType;

            // ReadAllText throws from the constructor if the path is missing or unreadable, so the
            // dialog is never created in that case.
            tbReleaseNotes.Text = System.IO.File.ReadAllText(path);

            //unselect selected text
            tbReleaseNotes.SelectedText = String.Empty;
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
            this.tbReleaseNotes = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tbReleaseNotes
            // 
            this.tbReleaseNotes.CausesValidation = false;
            this.tbReleaseNotes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbReleaseNotes.Location = new System.Drawing.Point(0, 0);
            this.tbReleaseNotes.Multiline = true;
            this.tbReleaseNotes.Name = "tbReleaseNotes";
            this.tbReleaseNotes.ReadOnly = true;
            this.tbReleaseNotes.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbReleaseNotes.Size = new System.Drawing.Size(784, 662);
            this.tbReleaseNotes.TabIndex = 0;
            this.tbReleaseNotes.TabStop = false;
            this.tbReleaseNotes.WordWrap = false;
            // 
            // DialogReleaseNotes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 662);
            this.Controls.Add(this.tbReleaseNotes);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogReleaseNotes";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Release-Notes for ";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
