/*
 * Builds a text report about the connected devices in the shared TestReport list. The constructor
 * creates the device-manager collection and an empty report. Test appends a device-count line and
 * then opens and closes the first device. Report appends one line per device, or a single
 * not-found line, and returns the same list. Nothing clears the list, so repeated calls keep
 * adding lines.
 */
using System.Collections.Generic;
using Mx5Cpp;

using DraveDor;
using Mx5Manager.Mx5DeviceManagment;

namespace Mx5Manager
{
    public class Mx5Mvc
    {
        List<string> TestReport;
        Mx5DeviceManagers DeviceManagers;

        public Mx5Mvc()
        {
            DeviceManagers = new Mx5DeviceManagers();
            TestReport = new List<string>();
        }

        public void Test()
        {
            TestReport.Add("Total " + DeviceManagers.COUNT.ToString() + " device(s) found.");
            if (DeviceManagers.COUNT > 0)
            {
                // Only the first device is opened and closed; the results of Open and Close are
                // not read.
                DeviceManagers.Open(DeviceManagers.DEVICES[0]);
                DeviceManagers.Close(DeviceManagers.DEVICES[0]);
            }
        }

        public List<string> Report()
        {
            if (DeviceManagers.COUNT > 0)
            {
                foreach (Mx5UsbDevice d in DeviceManagers.DEVICES)
                {
                    TestReport.Add(d.ToString());
                }
            }
            else
            {
                TestReport.Add("No device found...");
            }

            // The live list is returned, so the caller sees later additions too.
            return TestReport;
        }
    }
}
