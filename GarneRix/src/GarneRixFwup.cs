/*
 * A window holding a single progress bar, laid out in code, with its title-bar control box hidden.
 */
using System.Windows.Forms;

namespace GarneRix
{
    public class GarneRixFwup : Form
    {
        private ProgressBar FwupProgressBar;

        public GarneRixFwup()
        {
            InitializeComponent();
            ControlBox = false;
        }

        private void InitializeComponent()
        {
            this.FwupProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // FwupProgressBar
            this.FwupProgressBar.Location = new System.Drawing.Point(26, 42);
            this.FwupProgressBar.Name = "FwupProgressBar";
            this.FwupProgressBar.Size = new System.Drawing.Size(398, 26);
            this.FwupProgressBar.TabIndex = 0;
            // GarneRixFwup
            this.ClientSize = new System.Drawing.Size(457, 125);
            this.Controls.Add(this.FwupProgressBar);
            this.Name = "GarneRixFwup";
            this.ResumeLayout(false);
        }
    }
}
