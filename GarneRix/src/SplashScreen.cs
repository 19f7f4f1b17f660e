/*
 * Builds a borderless, centered 300 by 80 window holding only the product name, kept off the
 * taskbar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarneRix
{
    /// <summary>
    /// Shown by Program.DoSplash while the configuration loads.
    /// </summary>
    public class SplashScreen : Form
    {
        public SplashScreen()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(300, 80);
            this.ShowInTaskbar = false;
            // Fill docking with middle-centre alignment keeps the name centred across the whole
            // client area.
            this.Controls.Add(new Label { Text = Application.ProductName, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
