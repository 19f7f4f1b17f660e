/*
 * Holds the devices grouped into one unit and resolves the unit's display name and images from a
 * Mx5XmlConfig. The lookups are keyed on the hardware IDs of the first one or two devices, with a
 * fallback to their VID/PID strings. Add creates the device list on first use, so a new unit has a
 * null list and every lookup returns an empty string until a device is added. The static helpers
 * pick the devices with the lowest and highest value read from a fixed slice of each HWID.
 */
using System;
using System.Collections.Generic;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;

namespace CydaNex
{
    public class CydaNexUnit
    {
        private String UnitName;
        private List<CydaNexDevice> CliDevices;
    
        public CydaNexUnit()
        {
            UnitName = "Unknown";
            CliDevices = null;
        }

        // Accessor...

        public List<CydaNexDevice> CLIDEVICES
        {
            // Returns the field itself rather than a copy, and it is null before the first Add.
            get { return CliDevices; }
        }

        // Modifiers...

        public void Add(CydaNexDevice CliDevice)
        {
            if(CliDevices == null)
            {
                CliDevices = new List<CydaNexDevice>();
            }
            CliDevices.Add(CliDevice);
        }

        public void Remove(CydaNexDevice CliDevice)
        {
            if(CliDevices != null)
            {
                CliDevices.Remove(CliDevice);
            }
        }

        // Accessors ...

        public String GetName(Mx5XmlConfig XmlConfig)
        {
            // A single device is looked up by its HWID, then by VIDPID if that gives null or
            // empty. With more devices, only the first two are passed as a pair, in list order,
            // with the same fallback.
            if ((CliDevices == null) || (CliDevices.Count == 0))
            {
                return String.Empty;
            }

            // Get the entry and check to make sure it's not null...
            String Name;

            // 1) Do special case single device...
            if (CliDevices.Count == 1)
            {
                // First try HWID...
                Name = XmlConfig.GetDeviceName(CliDevices[0].HWID);
                if ((Name == null) || (Name == String.Empty))
                {
                    // Second try VIDPID...
                    Name = XmlConfig.GetDeviceName(CliDevices[0].VIDPID);
                }

                // second case, multiple devices...
            }
            else
            {
                // First try HWIDs...
                Name = XmlConfig.GetDeviceName(CliDevices[0].HWID, CliDevices[1].HWID);
                if ((Name == null) || (Name == String.Empty))
                {
                    // Second try VIDPID...
                    Name = XmlConfig.GetDeviceName(CliDevices[0].VIDPID, CliDevices[1].VIDPID);
                }
            }
            return Name;
        }

        public String GetPreviewImage(Mx5XmlConfig XmlConfig)
        {
            if ((CliDevices == null) || (CliDevices.Count == 0))
            {
                return String.Empty;
            }

            // 1) Do special case single device...
            if (CliDevices.Count == 1)
            {
                // A HWID that is null or shorter than six bytes falls back to the numeric VIDPID;
                // for example, "04D80001" parsed as base 16 gives 0x04D80001. With more devices,
                // only the first two HWIDs are used, with no VIDPID fallback.
                if ((CliDevices[0].HWID == null) || (CliDevices[0].HWID.Length < 6))
                {
                    // Need a 32-bit variant...
                    return XmlConfig.GetDevicePreviewImage(Convert.ToUInt32(CliDevices[0].VIDPID,16));
                }
                else
                {
                    return XmlConfig.GetDevicePreviewImage(CliDevices[0].HWID);
                }

                // 2) Multiple devices...
            }
            else
            {
                return XmlConfig.GetDevicePreviewImage(CliDevices[0].HWID, CliDevices[1].HWID);
            }
        }

        public String GetImage(Mx5XmlConfig XmlConfig)
        {
            if ((CliDevices == null) || (CliDevices.Count == 0))
            {
                return String.Empty;
            }

            // 1) Do special case single device...
            if (CliDevices.Count == 1)
            {
                // Uses the same selection rule as GetPreviewImage, but asks for the full image.
                if ((CliDevices[0].HWID == null) || (CliDevices[0].HWID.Length < 6))
                {
                    // Need a 32-bit variant...
                    return XmlConfig.GetDeviceImage(Convert.ToUInt32(CliDevices[0].VIDPID, 16));
                }
                else
                {
                    return XmlConfig.GetDeviceImage(CliDevices[0].HWID);
                }

                // 2) Multiple devices...
            }
            else
            {
                return XmlConfig.GetDeviceImage(CliDevices[0].HWID, CliDevices[1].HWID);
            }
        }

        public String GetImageKey(Mx5XmlConfig XmlConfig)
        {
            // Get the full image path...
            String Image = GetImage(XmlConfig);
            // GetFileNameWithoutExtension keeps only the bare name, so "Images/unit.png" gives
            // "unit". A null image path gives an empty string.
            if(Image != null)
            {
                // Return the image file name without its extension...
                return System.IO.Path.GetFileNameWithoutExtension(Image);
            }
            return String.Empty;
        }

        public static CydaNexDevice GetCliDevice1(CydaNexUnit CliUnit)
        {
            // Picks the device whose HWID bytes 2 to 5, read by BitConverter as a UInt32, give the
            // lowest value. Ties keep the earlier device, a one-device unit returns that device,
            // and a unit with no list returns null.
            CydaNexDevice CliDevice = null;

            // Parse the clidevices...
            if (CliUnit.CLIDEVICES != null)
            {
                foreach (CydaNexDevice DeviceCli in CliUnit.CLIDEVICES)
                {
                    if (CliDevice == null)
                    {
                        CliDevice = DeviceCli;
                    }
                    else
                    {
                        // Condition based upon lowest HWID value...
                        if (BitConverter.ToUInt32(DeviceCli.HWID, 2) < BitConverter.ToUInt32(CliDevice.HWID, 2))
                        {
                            CliDevice = DeviceCli;
                        }
                    }
                }
            }
            return CliDevice;
        }

        public static CydaNexDevice GetCliDevice2(CydaNexUnit CliUnit)
        {
            // Mirrors GetCliDevice1 but picks the highest value, and only for units of two or more
            // devices. A single-device unit yields null, and ties keep the earlier device.
            CydaNexDevice CliDevice = null;

            // Parse the clidevices...
            if ((CliUnit.CLIDEVICES != null) && (CliUnit.CLIDEVICES.Count > 1))
            {
                foreach (CydaNexDevice DeviceCli in CliUnit.CLIDEVICES)
                {
                    if (CliDevice == null)
                    {
                        CliDevice = DeviceCli;
                    }
                    else
                    {
                        // Condition based upon highest HWID value...
                        if (BitConverter.ToUInt32(DeviceCli.HWID, 2) > BitConverter.ToUInt32(CliDevice.HWID, 2))
                        {
                            CliDevice = DeviceCli;
                        }
                    }
                }
            }
            return CliDevice;
        }
    }
}
