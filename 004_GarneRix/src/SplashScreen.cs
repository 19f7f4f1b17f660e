using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace GarneRix
{
    /// <summary>
    /// Shown by Program.DoSplash on its own thread while the configuration loads.
    /// </summary>
    public class SplashScreen : Form
    {
        /// <summary>
        /// Set once the splash is on screen. Mono's drawing libraries must not be used from two UI
        /// threads at once, so the main form waits for this before it builds its controls.
        /// </summary>
        internal static readonly ManualResetEvent Displayed = new ManualResetEvent(false);

        public SplashScreen()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(300, 80);
            this.ShowInTaskbar = false;
            this.Controls.Add(new Label { Text = "Mx5 Device Management Utility\r\nLoading...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Update();
            Displayed.Set();
        }
    }
}
