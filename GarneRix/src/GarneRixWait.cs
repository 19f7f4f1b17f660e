/*
 * A small top-most wait window with two alternative layouts built on demand. InitializeComponent
 * makes a fixed 110x25 window with a progress bar that UpdateProgress sets. Buffer instead fills a
 * 98x110 window with the wait image, centred on screen. The constructor builds neither, so one
 * must be called before the form is shown.
 */
using System;
using System.Windows.Forms;

namespace GarneRix
{
    public class GarneRixWait : Form
    {
        private ProgressBar WaitFormProgressBar;
        private PictureBox BufferBox;

        public GarneRixWait()
        {
            ControlBox = false;
            CenterToParent();
        }
        /// <summary>
        /// Requires InitializeComponent first, or the bar is null; ProgressBar throws for values
        /// outside Minimum to Maximum, which default to 0 to 100.
        /// </summary>
        public void UpdateProgress(int progress)
        {
            WaitFormProgressBar.Value = progress;
        }

        public void InitializeComponent()
        {
            this.WaitFormProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // WaitFormProgressBar
            this.WaitFormProgressBar.Location = new System.Drawing.Point(3, 1);
            this.WaitFormProgressBar.Name = "WaitFormProgressBar";
            this.WaitFormProgressBar.Size = new System.Drawing.Size(99, 15);
            this.WaitFormProgressBar.TabIndex = 2;
            // GarneRixWait
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(104, 19);
            this.ControlBox = false;
            this.Controls.Add(this.WaitFormProgressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximumSize = new System.Drawing.Size(110, 25);
            this.MinimumSize = new System.Drawing.Size(110, 25);
            this.Name = "GarneRixWait";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        public void Buffer()
        {
            this.BufferBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.BufferBox)).BeginInit();
            this.SuspendLayout();
            // BufferBox
            this.BufferBox.Image = global::GarneRix.Properties.Resources.wait;
            this.BufferBox.Location = new System.Drawing.Point(0, 0);
            this.BufferBox.Name = "BufferBox";
            this.BufferBox.Size = new System.Drawing.Size(98, 110);
            this.BufferBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.BufferBox.TabIndex = 0;
            this.BufferBox.TabStop = false;
            // Fill docking stretches the image over the whole client area, whatever the Size set
            // above.
            this.BufferBox.Dock = System.Windows.Forms.DockStyle.Fill;
            // GarneRixWait
            this.ClientSize = new System.Drawing.Size(98, 110);
            this.Controls.Add(this.BufferBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "GarneRixWait";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.BufferBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
