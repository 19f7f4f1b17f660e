using System.Drawing;

namespace GarneRix.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// Blank placeholder for the wait animation shown by GarneRixWait.Buffer.
        /// </summary>
        internal static Image wait
        {
            get { return new Bitmap(98, 110); }
        }
    }
}
