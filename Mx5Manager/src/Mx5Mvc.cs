/*
 * Runs a simple check of the connected readers and collects the results as text lines. Test
 * records the device count, then opens and closes the first device. Report adds one line per
 * device, or a single not-found line, and returns the same list, so lines from earlier Test and
 * Report calls remain in it.
 */
using System;
using System.Collections.Generic;

using DraveDor;

using Mx5Manager.Mx5DeviceManagment;
using Mx5Manager.Mx5Settings;

namespace Mx5Manager
{
    public class Mx5Mvc
    {
        private List<string> TestReport;
        private Mx5DeviceManagers DeviceManagers;
        public Mx5Mvc()
        {
            this.DeviceManagers = new Mx5DeviceManagers();
            this.TestReport = new List<string>();
        }
        public void Test()
        {
            this.TestReport.Add("Total " +  this.DeviceManagers.COUNT.ToString() + " device(s) found.");
            if (this.DeviceManagers.COUNT > 0)
            {
                // Open and Close act back to back on the same first device.
                this.DeviceManagers.Open(this.DeviceManagers.DEVICES[0]);
                this.DeviceManagers.Close(this.DeviceManagers.DEVICES[0]);
            }
        }
        public List<String> Report()
        {
            if (this.DeviceManagers.COUNT > 0)
            {
                // Each device is written through its own ToString.
                foreach (Mx5Cpp.Mx5UsbDevice device in this.DeviceManagers.DEVICES)
                {
                    this.TestReport.Add(device.ToString());
                }
            }
            else
            {
                this.TestReport.Add("No device found...");
            }
            return this.TestReport;
        }
    }
}
