/*
 * Builds list-view entries for connected loader devices, taking each entry's display name and
 * image key from Mx5XmlConfig. One constructor handles a BL2 USB device by its vendor and product
 * IDs. The other handles one or two BL3 CydaNexUnit objects by hardware ID, writes the chosen name
 * back into each source device, and gathers those devices into a new unit exposed through CLIUNIT.
 * Any other input leaves the text empty and CLIUNIT null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mx5Cpp;
using CydaNex;
using Mx5Manager;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;

namespace GarneRix
{
    public class GarneRixMainListViewItem : ListViewItem
    {
        /// <summary>
        /// Set only by the BL3 constructor when it receives one or two units; null otherwise.
        /// </summary>
        private CydaNexUnit CliUnit;

        public GarneRixMainListViewItem()
        {
            CliUnit = null;
        }
        public GarneRixMainListViewItem(Mx5UsbDevice Device, Mx5XmlConfig XmlConfig)
        {
            /**	GarneRixMainListViewItem(
             *		Mx5UsbDevice Device,
             *		Mx5XmlConfig XmlConfig )
             *	??	Constructor Method
             *	->	Passes Wrapped Mx5UsbDevice Object
             *		and Wrapped Mx5XmlConfig Object
             *	--> Generates Form ListView Item for BL2 Device
             */

            string Pid = Device.Pid.ToString("X4");
            // Both IDs become four uppercase hex digits, so Vid 0x1A2B and Pid 0x0003 give the
            // name key "1A2B0003", while the image is looked up by Pid alone.
            string Vid = Device.Vid.ToString("X4");
            this.Text = XmlConfig.GetDeviceName(Vid + Pid);
            this.ImageKey = XmlConfig.GetBL2DeviceImage(Pid);
        }
        public GarneRixMainListViewItem(List<CydaNexUnit> CliUnits, Mx5XmlConfig XmlConfig)
        {
            /**	GarneRixMainListViewItem(
             *		List<CydaNexUnit> CliUnits,
             *		Mx5XmlConfig XmlConfig )
             *	??	Constructor Method
             *	->	Passes List of CydaNexUnit Objects
             *		and Wrapped Mx5XmlConfig Object
             *	--> Generates Form ListView Item for BL3 Device
             */

            if (CliUnits != null)
            {
                int CliUnitCount = CliUnits.Count();
                // A count of 0, or of 3 and above, falls to default, leaving Text empty and
                // CliUnit null; each unit must hold at least one device, since only CLIDEVICES[0]
                // is read.
                switch (CliUnitCount)
                {
                    case 1:
                        // Single BL3 Loader
                        Byte[] HwId = CliUnits[0].CLIDEVICES[0].HWID;
                        // An 8-byte HwId is named through VIDPID; a null or other-length HwId
                        // takes the HwId-based lookups below.
                        if ((HwId != null) && (HwId.Length == 8))
                        {
                            this.Text = XmlConfig.GetDeviceName(CliUnits[0].CLIDEVICES[0].VIDPID);
                            // Reads characters 4 to 7 of VIDPID, so VIDPID must be at least 8
                            // characters long.
                            string vid = CliUnits[0].CLIDEVICES[0].VIDPID.Substring(4, 4);
                            this.ImageKey = XmlConfig.GetBL3VrsDeviceImage(vid, HwId);
                        }
                        else
                        {
                            this.ImageKey = XmlConfig.GetDeviceImage(HwId);
                            this.Text = XmlConfig.GetDeviceName(HwId);
                        }
                        // Runs after Text is chosen, so the source device carries the same name as
                        // the list item.
                        CliUnits[0].CLIDEVICES[0].NAME = this.Text;
                        this.CliUnit = new CydaNexUnit();
                        this.CliUnit.Add(CliUnits[0].CLIDEVICES[0]);
                        break;
                    case 2:
                        // Dual BL3 Loader
                        Byte[] HwId1 = CliUnits[0].CLIDEVICES[0].HWID;
                        Byte[] HwId2 = CliUnits[1].CLIDEVICES[0].HWID;
                        // Image and name depend on both hardware IDs together, and both devices
                        // then receive that one combined name.
                        this.ImageKey = XmlConfig.GetDeviceImage(HwId1, HwId2);
                        this.Text = XmlConfig.GetDeviceName(HwId1, HwId2);
                        CliUnits[0].CLIDEVICES[0].NAME = this.Text;
                        CliUnits[1].CLIDEVICES[0].NAME = this.Text;
                        this.CliUnit = new CydaNexUnit();
                        foreach (CydaNexUnit CliUnit in CliUnits)
                            this.CliUnit.Add(CliUnit.CLIDEVICES[0]);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Lets code that formats the item as a string show its device name.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }

        public CydaNexUnit CLIUNIT { get { return this.CliUnit; } }
        public string IMAGE { get { return this.ImageKey; } }
    }
}
