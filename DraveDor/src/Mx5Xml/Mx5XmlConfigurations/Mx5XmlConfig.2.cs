/*
 * Reads a device configuration XML file once, when the object is built, into in-memory lists and
 * answers device lookups from them. The constructor fixes the file name and calls Load, which runs
 * a series of loaders. Each loader opens its own XmlReader on the same file, scans forward to one
 * section and fills one list or value, so the sections may appear in any order. A loader that
 * throws sets the shared Error flag that ERROR reports, and the remaining loaders still run. The
 * public Get, Can and Require methods turn a hardware ID byte array, a USB PID or a name into a
 * string key. They search the lists for a match and fall back to defaults such as an empty string,
 * -1, null or a default image path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;


namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
    /// <summary>
    /// Several lookups share one rule for turning a hardware ID array into a series key. Three
    /// bytes become six hex digits, eight bytes are decoded whole as text, and other arrays of at
    /// least six bytes are decoded from bytes 2 to 5. Each method that uses this rule repeats it in
    /// its own code, and they differ in how they treat the remaining lengths.
    /// </summary>
    public class Mx5XmlConfig
    {
        #region Private Local Variables

        /// <summary>
        /// Path that every loader passes to XmlReader.Create. The constructor sets it before Load,
        /// and nothing in the class changes it afterwards.
        /// </summary>
        private string Filename;
        private XmlReader Reader;
        private XmlDocument Document;
        /// <summary>
        /// Zero until a loader catches an exception and stores -1. No code resets it, so one failed
        /// section keeps ERROR true for the life of the object.
        /// </summary>
        private int Error;
        /// <summary>
        /// Text of the utilityversion element inside settings; if several appear, the last one read
        /// wins. It stays null when the element or section is absent.
        /// </summary>
        private string UtilityVersion;
        /// <summary>
        /// Created empty before the file is read, so it is never null, even when bl3definitions is
        /// absent.
        /// </summary>
        private List<string> BL3HwPids;
        /// <summary>
        /// Null when the file has no bl2definitions section, because the loader creates the list
        /// only on reaching that element.
        /// </summary>
        private List<Mx5XmlConfigBL2HwPid> BL2HwPids;
        /// <summary>
        /// Null when the file has no bl3vrsdefinitions section. Otherwise it holds one entry per
        /// bl3vrshwpid element, in file order.
        /// </summary>
        private List<Mx5XmlConfigBL3VRSHwPid> BL3VrsHwPids;
        /// <summary>
        /// Null when the file has no seriesdefinitions section. Each entry is one hwdefinition
        /// found inside that section.
        /// </summary>
        private List<Mx5XmlConfigSeries> Serieses;
        /// <summary>
        /// Created empty before reading, so it is never null. Entries carry the Nbr and Desc of the
        /// category they sit in.
        /// </summary>
        private List<Mx5XmlConfigHardware> Hardwares;
        /// <summary>
        /// Null when the file has no piddefinitions section. Several lookups replace a null value
        /// with an empty list before looping.
        /// </summary>
        private List<Mx5XmlConfigPidDef> PidDefs;
        /// <summary>
        /// Created empty before reading, so the group loops in the pair lookups and CanGroup run
        /// even when the file has no groupings.
        /// </summary>
        private List<Mx5XmlConfigGroup> Groups;
        /// <summary>
        /// Null when the file has no devicechannelcontrol section. Both GetChannelControl overloads
        /// and RequireDedicatedChannel test for that.
        /// </summary>
        private List<Mx5XmlConfigDeviceChannelControl> DeviceChannelControls;
        /// <summary>
        /// Null when the file has no channelattributes section, in which case CanBeDedicatedChannel
        /// answers false for every number.
        /// </summary>
        private List<Mx5XmlConfigChannelAttribute> ChannelAttributes;
        /// <summary>
        /// Null when the file has no outputcontroldescriptions section, in which case every
        /// GetChannelDescriptions overload that reads it returns null.
        /// </summary>
        private List<Mx5XmlConfigOutputControlDescription> OutputControlDescriptions;
        /// <summary>
        /// Always a list, possibly empty, because Load_NonMx5DevicesVidPids returns a new list even
        /// when the fingerprint section is absent or reading fails.
        /// </summary>
        private List<Mx5XmlConfigDeviceVidPid> FPDevices;
        /// <summary>
        /// Always a list, possibly empty, filled from the rfiddual section in the same way as
        /// FPDevices.
        /// </summary>
        private List<Mx5XmlConfigDeviceVidPid> RFIDDualDevices;
        #endregion
        #region Constructor

        /// <summary>
        /// File Cfgname is default value Mx5Config.xml
        /// </summary>
        public Mx5XmlConfig()
        {
            // The name has no directory part, so XmlReader.Create resolves it as a relative path.
            Filename = "Mx5Config.xml";
            // Loading runs inside the constructor, so a new instance already holds every list.
            // Loader exceptions are swallowed rather than thrown, so callers learn of a failure
            // only through ERROR.
            Load();
        }
        #endregion
        #region Public Members

        /// <summary>
        /// True once any loader has failed. It cannot say which section failed or how much of that
        /// section was read before the failure.
        /// </summary>
        public bool ERROR
        {
            get
            {
                if (Error == 0)
                {
                    return false;
                }

                return true;
            }
        }
        #endregion

        /// <summary>
        /// Values of CydaNexClient.DEVICE_TYPE (Mx5DeviceManager.getMaster): 1 BL3 master, 2 serial master.
        /// </summary>
        public enum Device_Type { BL3 = 1, SRL = 2 }

        #region values in bit order for readability
        /// <summary>
        /// Bit fields of the 32-bit value parsed from an eight-character hardware ID in
        /// GetDeviceName(byte[]). MAG is bits 21 to 23, BAR bits 18 to 20, FP bits 15 to 17, RFID
        /// bits 12 to 14 and COM bits 0 to 2. BT is bit 0 alone, so it lies inside COM.
        /// </summary>
        private enum BITMASK
        {
            MAG = 0x00E00000,
            BAR = 0x001C0000,
            FP = 0x00038000,
            RFID = 0x00007000,
            COM = 0x00000007,
            BT = 0x00000001
        };

        /// <summary>
        /// Right-shift counts that move each BITMASK field down to bit 0. GetDeviceName(byte[])
        /// uses only the BAR and RFID shifts, because it tests MAG, FP and BT only for being
        /// nonzero.
        /// </summary>
        private enum SHIFT
        {
            MAG = 21,
            BAR = 18,
            FP = 15,
            RFID = 12,
            COM = 0
        };
        #endregion
        /// <summary>
        /// Each loader reads the file from its start on its own reader, so no call depends on
        /// another. A failure in one leaves only its own list partly filled, empty or null, and the
        /// loaders after it still run.
        /// </summary>
        private void Load()
        {
            Load_UtilityVersion();
            RFIDDualDevices = Load_NonMx5DevicesVidPids("rfiddual");
            FPDevices = Load_NonMx5DevicesVidPids("fingerprint");
            Load_BL3HwPids();
            Load_BL2HwPid();
            Load_BL3VrsHwPids();
            Load_Series();
            Load_Hardwares();
            Load_PidDefinitions();
            Load_Groupings();
            Load_DeviceChannelControl();
            Load_ChannelAttributes();
            Load_OutputControlDescriptions();
        }
        /// <summary>
        /// Collects the vidpid entries under the first element named NodeName. Each entry's text is
        /// split at commas: the first part becomes VID and the second PID, so "AAAA,BBBB" gives VID
        /// "AAAA" and PID "BBBB", and any further parts are ignored. An entry without a comma makes
        /// tmp[1] throw, which sets Error and returns the entries read so far. A missing section
        /// gives an empty list, never null.
        /// </summary>
        private List<Mx5XmlConfigDeviceVidPid> Load_NonMx5DevicesVidPids(string NodeName)
        {
            List<Mx5XmlConfigDeviceVidPid> retval = new List<Mx5XmlConfigDeviceVidPid>();
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    // At the first opening tag of the section the inner loop takes over. It
                    // consumes nodes up to the matching closing tag and leaves the reader there,
                    // which the check after it depends on.
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == NodeName)
                    {
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "vidpid")
                            {
                                // ReadString returns the element's text and leaves the reader on
                                // the vidpid end tag, so the section end test just below does not
                                // match it.
                                List<string> tmp = MyReader.ReadString().Split(',').ToList<string>();
                                Mx5XmlConfigDeviceVidPid dev = new Mx5XmlConfigDeviceVidPid();
                                dev.VID = tmp[0];
                                dev.PID = tmp[1];
                                retval.Add(dev);
                            }
                            // This break leaves the inner loop at the end of the section, so every
                            // vidpid entry in the section is picked up first.
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == NodeName)
                            {
                                break;
                            }
                        }
                    }
                    // The reader arrives here still on the section's end tag from the inner loop,
                    // so the scan stops after the first matching section. Without that section,
                    // the loop simply reads to the end of the file.
                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == NodeName)
                    {
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                // The exception is swallowed. Error records the failure, and the partial list is
                // still returned, and Load stores it.
                Error = -1;
            }
            finally
            {
                if (MyReader != null)
                {
                    MyReader.Close();
                }
            }
            return retval;
        
        }
        /// <summary>
        /// Returns the series whose ID equals the key built from hwid, or null. Null input and
        /// arrays of four or five bytes (or fewer, apart from three) return null without searching,
        /// while lengths of 7 and of 9 or more fall into the bytes 2 to 5 branch. String.Compare
        /// without options is case-sensitive and culture-sensitive, so the key must match the ID's
        /// casing exactly.
        /// </summary>
        public Mx5XmlConfigSeries GetConfigSeries(byte[] hwid )
        {
            if (hwid == null)
            {
                return null;
            }

            string hw_string;
            if (hwid.Length == 3)
            {
                // BitConverter writes two uppercase hex digits per byte, joined by dashes. For
                // example, {0x1A, 0x04, 0x10} gives "1A-04-10", which becomes "1A0410" once the
                // dashes are removed.
                hw_string = BitConverter.ToString(hwid).Replace("-", string.Empty);
            }
            else if (hwid.Length == 8)
            {
                // The eight bytes are read as characters in the system default encoding; for
                // single-byte text such as ASCII, each byte gives one character of the key.
                hw_string = System.Text.Encoding.Default.GetString(hwid, 0, 8);
            }
            else if (hwid.Length >= 6)
            {
                // Only the four bytes at offsets 2 to 5 form the key; the first two bytes and
                // anything past offset 5 are ignored.
                hw_string = System.Text.Encoding.Default.GetString(hwid, 2, 4);
            }
            else
            {
                return null;
            }
            if (Serieses != null)
            {
                foreach (Mx5XmlConfigSeries series in Serieses)
                {
                    // The first series with a matching ID wins, so a later series with the same ID
                    // is never returned.
                    if (String.Compare(hw_string, series.ID) == 0)
                    {
                        return series;
                    }
                }
            }
            return null;
        }
        //-----------------------------------
        public List<Mx5XmlConfigDeviceVidPid>  GetFPDevices()
        {
            // Returns the stored list itself, not a copy. A caller that changes it also changes
            // what GetDeviceName(string) and GetBL2DeviceImage see.
            return FPDevices;
        }
        //-----------------------------------
        public List<Mx5XmlConfigDeviceVidPid> GetRFIDDualDevices()
        {
            // Returns the stored rfiddual list itself. It is empty, not null, when that section is
            // absent.
            return RFIDDualDevices;
        }
        //-----------------------------------
        public List<string> GetBL3Pids()
        {
            // Returns the stored list, which holds the raw text of each bl3hwpid element in file
            // order.
            return BL3HwPids;
        }
        //---------------------------
        public List<string> GetBL3VrsPids()
        {
            // Builds a fresh list of just the PID strings in file order, so changing the result
            // does not touch the stored entries.
            List<string> retval = new List<string>();
            foreach (Mx5XmlConfigBL3VRSHwPid pid in BL3VrsHwPids)
            {
                retval.Add(pid.PID);
            }
            return retval;
        }
        //-----------------------------------
        public string GetUtilityVersion()
        {
            // Null when the file has no utilityversion element inside settings.
            return UtilityVersion;
        }
        //-----------------------------------
        public string GetDeviceFirmwareVersion(byte[] hwid)
        {
            // Follows the shared key rule, except that arrays shorter than six bytes (other than
            // three) are decoded from bytes 0 to 3 instead of being rejected. Such an array needs
            // at least four bytes for GetString to succeed.
            string hw_string = null;

            if (hwid == null)
            {
                return string.Empty;
            }

            if (hwid.Length == 3)
            {
                hw_string = BitConverter.ToString(hwid).Replace("-", string.Empty);
            }
            else if (hwid.Length == 8)
            {
                hw_string = System.Text.Encoding.Default.GetString(hwid, 0, 8);
            }
            else if (hwid.Length >= 6)
            {
                hw_string = System.Text.Encoding.Default.GetString(hwid, 2, 4);
            }
            else
            {
                hw_string = System.Text.Encoding.Default.GetString(hwid, 0, 4);
            }

            if (Serieses != null)
            {
                foreach (Mx5XmlConfigSeries series in Serieses)
                {
                    if (String.Compare(hw_string, series.ID) == 0)
                    {
                        return series.FWVERSION;
                    }
                }
            }

            // A key that matches no series yields this fixed version string rather than an empty
            // one, so callers cannot tell an unknown device from one configured with this version.
            return "0.8.5";
        }

        /// <summary>
        /// Returns the series' download_speed as an integer. It returns -1 for a null array, for no
        /// matching series, or for an empty setting. Int32.Parse throws on text that is not a whole
        /// number, and that exception is not caught here.
        /// </summary>
        public int GetDeviceDownloadSpeed(byte[] hwid)
        {
            string hw_string = null;

            if (hwid == null)
            {
                return -1;
            }

            if (hwid.Length == 3)
            {
                hw_string = BitConverter.ToString(hwid).Replace("-", string.Empty);
            }
            else if (hwid.Length == 8)
            {
                hw_string = System.Text.Encoding.Default.GetString(hwid, 0, 8);
            }
            else 
            {
                // Every length other than 3 and 8 is read at offset 2, so the array needs at least 6
                // bytes or GetString throws.
                hw_string = System.Text.Encoding.Default.GetString(hwid, 2, 4);
            }

            if (Serieses != null)
            {
                foreach (Mx5XmlConfigSeries series in Serieses)
                {
                    if (String.Compare(hw_string, series.ID) == 0)
                    {
                        // Only an empty string maps to -1 here. A value such as "115200" parses to
                        // 115200.
                        if (series.DOWNLOADSPEED == string.Empty)
                        {
                            return -1;
                        }
                        return Int32.Parse(series.DOWNLOADSPEED);
                    }
                }
            }
            return -1;
        }
        //-----------------------------------
        public string GetDeviceName(byte[] hwid)
        {
            // Null gives "?", and lengths under six other than three give an empty string.
            // Eight-byte IDs are named from their bits alone, without consulting the file. Other
            // lengths return the HWDESC of the matching series, or the key itself when nothing
            // matches.
            String hw_string = null;

            if (hwid == null)
            {
                return "?";
            }

            if (hwid.Length == 3)
            {
                hw_string = BitConverter.ToString(hwid).Replace("-", string.Empty);
            }
            else if (hwid.Length == 8)
            {
                hw_string = System.Text.Encoding.Default.GetString(hwid, 0, 8);

                string ret_val = "";

                // Parses the eight characters as a hexadecimal number. Any character outside 0-9
                // and A-F (in either case) makes Convert throw, and that exception leaves this
                // method. Values whose first digit is 8 or above come out negative, which does not
                // change the bit tests below.
                Int32 val = Convert.ToInt32(hw_string, 16);
               
                Int32 ivalue = 0;

                
                // The first two hex digits choose the base name; any prefix not listed falls back
                // to "MX5".
                switch (hw_string.Substring(0, 2))
                {
                    case "1C":
                        ret_val += "K9J";
                        break;
                        
                    case "1A":
                        ret_val += "MX5P3";
                        break;

                    case "19":
                        ret_val += "MX5PC";
                        break;

                    case "18":
                        ret_val += "K9";
                        break;

                    default:
                        ret_val += "MX5";
                        break;
                }

                // Suffixes are appended in a fixed order: BT, MAG, BAR, FP, RFID. Worked example:
                // "1A041000" parses to 0x1A041000. Prefix "1A" gives MX5P3. Bit 0 and bits 21 to
                // 23 are clear, bits 18 to 20 hold 1, giving "-2D", bits 15 to 17 are clear, and
                // bits 12 to 14 hold 1, giving "-M2". The name is therefore "MX5P3-2D-M2".
                if ((val & (int)BITMASK.BT) != 0)
                    ret_val += "-BT";
                if ((val & (int)BITMASK.MAG) != 0)
                    ret_val += "-MAG";

                // The BAR field is three bits wide, so it ranges from 0 to 7. A value of 1 adds
                // "-2D", every value from 2 up adds "-2DW", and 0 adds nothing.
                ivalue = (val & (int)BITMASK.BAR) >> (int)SHIFT.BAR;

                if (ivalue == 1)
                    ret_val += "-2D";
                else if (ivalue > 1)
                    ret_val += "-2DW";

                if ((val & (int)BITMASK.FP) != 0)
                    ret_val += "-FP";

                // RFID field values 1 to 4 each add one suffix; 0 and values 5 to 7 add nothing.
                ivalue = (val & (int)BITMASK.RFID) >> (int)SHIFT.RFID;
                if (ivalue == 1)
                    ret_val += "-M2";
                else if (ivalue == 2)
                    ret_val += "-R4";
                else if (ivalue == 3)
                    ret_val += "-DF";
                else if (ivalue == 4)
                    ret_val += "-EM";

                return ret_val;
             }
            else if (hwid.Length >= 6)
            {
                hw_string = System.Text.Encoding.Default.GetString(hwid, 2, 4);
            }
            else
            {
                // Arrays shorter than six bytes, apart from three-byte ones, end here with an
                // empty name, unlike null input, which gets "?".
                hw_string = "";
                return hw_string;
            }

            if (Serieses != null && hw_string != null)
            {
                foreach (Mx5XmlConfigSeries series in Serieses)
                {
                    if (String.Compare(hw_string, series.ID) == 0)
                    {
                        return series.HWDESC;
                    }
                }
            }


            // With no matching series, the key is returned as the name. For example, a three-byte
            // ID gives its six hex digits.
            return hw_string;
        }
        //------------------------------------------
        public string GetDeviceName(byte[] hwid1, byte[] hwid2)
        {
            // Names a pair of devices by building "key1-key2" from bytes 2 to 5 of each array. It
            // returns the NAME of the first group that Mx5XmlConfigGroup.Equal accepts, or the
            // combined key itself when nothing matches. Both arrays must hold at least 14 bytes,
            // even though only bytes 2 to 5 are read.
            string hw_string = null;

            if (hwid1 == null || hwid2 == null)
            {
                return String.Empty;
            }
            if (hwid1.Length < 14 || hwid2.Length < 14)
            {
                return String.Empty;
            }

            string hwstring1 = System.Text.Encoding.Default.GetString(hwid1, 2, 4);
            string hwstring2 = System.Text.Encoding.Default.GetString(hwid2, 2, 4);

            // The pair key joins the two four-character keys with a dash, so "ABCD" and "EFGH"
            // give "ABCD-EFGH".
            hw_string = hwstring1 + "-" + hwstring2;

            // Groups is created before the file is opened, so it is empty rather than null when
            // there are no groupings, and this loop then finds nothing.
            foreach (Mx5XmlConfigGroup group in Groups)
            {
                if (group.Equal(new Mx5XmlConfigGroup(hw_string)))
                {
                    return group.NAME;
                }
            }

            return hw_string;
        }
        //-----------------------------------------------------
        public string GetPrimaryDeviceHwId(byte[] hwid1, byte[] hwid2)
        {
            // Builds the same pair key as GetDeviceName(byte[], byte[]) but needs only six bytes
            // per array. It returns the part of the matched group's GROUP string before the first
            // dash; for example, a group "ABCD-EFGH" gives "ABCD". That part comes from the file,
            // not from hwid1, so the result follows the order in which the group lists its IDs. No
            // match gives an empty string.
            string hw_string = null;

            if (hwid1 == null || hwid2 == null)
            {
                return String.Empty;
            }
            if (hwid1.Length < 6 || hwid2.Length < 6)
            {
                return String.Empty;
            }

            string hwstring1 = System.Text.Encoding.Default.GetString(hwid1, 2, 4);
            string hwstring2 = System.Text.Encoding.Default.GetString(hwid2, 2, 4);
            
            hw_string = hwstring1 + "-" + hwstring2;

            foreach (Mx5XmlConfigGroup group in Groups)
            {
                if (group.Equal(new Mx5XmlConfigGroup(hw_string)))
                {
                    return group.GROUP.Split('-')[0];
                }
            }

            return string.Empty;
        } 
        //-----------------------------------------------------
        public string GetDeviceName(string VidPid)
        {
            
            // Expects VidPid to be "0980" followed by a PID for the first three tables, and VID
            // plus PID for the two non-MX5 lists. The tables are tried in this order: old-version
            // PID definitions (which give the name of the series their first oldhwid names), bl2
            // entries, bl3 VRS entries, then the rfiddual and fingerprint devices. Everything sits
            // inside the PidDefs null check, so a file without piddefinitions yields an empty
            // string for every input.
            if (PidDefs != null)
            {
                foreach (Mx5XmlConfigPidDef data in PidDefs)
                {
                    if (String.Compare("0980" + data.PID, VidPid) == 0)
                    {
                        // A PID definition not flagged "Y" is skipped with continue, so a later
                        // definition with the same PID can still supply the name.
                        // GetDeviceImage(uint), by contrast, stops at the first match.
                        if (String.Compare(data.OLD_VERSION, "Y") != 0)
                        {
                            continue;
                        }
                        // Only the first comma-separated old hardware ID is used. For example,
                        // "0A01,0A02" looks up series "0A01".
                        string[] oldhwids = data.OLD_HWID.Split(',');
                        if (oldhwids != null)
                        {
                            // A null Serieses counts as empty, so the search moves on to the next
                            // definition and then to the later tables.
                            foreach (Mx5XmlConfigSeries series in Serieses ?? new List<Mx5XmlConfigSeries>())
                            {
                                if (String.Compare(series.ID, oldhwids[0]) == 0)
                                {
                                    return series.HWDESC;
                                }
                            }
                        }
                    }
                }
                // BL2 and BL3 VRS names come straight from their hwdesc elements, and a matching
                // BL2 entry wins over a BL3 VRS entry with the same PID.
                foreach (Mx5XmlConfigBL2HwPid data in BL2HwPids ?? new List<Mx5XmlConfigBL2HwPid>())
                {
                    if (String.Compare("0980" + data.PID, VidPid) == 0)
                    {
                        return data.HWDESC;
                    }
                }
                foreach (Mx5XmlConfigBL3VRSHwPid data in BL3VrsHwPids ?? new List<Mx5XmlConfigBL3VRSHwPid>())
                {
                    if (String.Compare("0980" + data.PID, VidPid) == 0)
                    {
                        return data.HWDESC;
                    }
                }
                // The two non-MX5 lists hold no descriptions, so a match returns a name fixed in
                // code rather than one read from the file.
                if (RFIDDualDevices != null)
                {
                    foreach (Mx5XmlConfigDeviceVidPid data in RFIDDualDevices)
                    {
                        // These lists match on VID and PID joined together, with no "0980" prefix;
                        // an entry "AAAA,BBBB" matches "AAAABBBB".
                        if (String.Compare(data.VID + data.PID, VidPid) == 0)
                        {
                            return "MX5T-RFID";
                        }
                    }
                }
                if (FPDevices != null)
                {
                    foreach (Mx5XmlConfigDeviceVidPid data in FPDevices)
                    {
                        if (String.Compare(data.VID + data.PID, VidPid) == 0)
                        {
                            return "MX5T-RFID-FP";
                        }
                    }
                }
            }
            return String.Empty;
        }
        //-----------------------------------------------------
        public string GetDeviceName(string VidPid1, string VidPid2)
        {
            return string.Empty;
        }
        //-----------------------------------
        public string GetDeviceImage(byte [] hwid)
        {
            // Returns the matched series' preview_image in uppercase, or "MX5.PNG" for null,
            // unsupported lengths or no match. Arrays of four or five bytes leave hw_string null,
            // and the check below turns that into the default.
            if (hwid == null)
            {
                return "MX5.PNG";
            }

            string hw_string = null;

            if (hwid.Length == 3)
            {
                hw_string = BitConverter.ToString(hwid).Replace("-", string.Empty);
            }
            else if (hwid.Length == 8)
            {
                hw_string = System.Text.Encoding.Default.GetString(hwid, 0, 8);
            }
            else if (hwid.Length >= 6)
            {
                hw_string = System.Text.Encoding.Default.GetString(hwid, 2, 4);
            }

            if (Serieses != null && hw_string != null)
            {
                foreach (Mx5XmlConfigSeries series in Serieses)
                {
                    if (String.Compare(hw_string, series.ID) == 0)
                    {
                        // The stored name is uppercased before it is returned, so "mx5p3.png" in
                        // the file comes back as "MX5P3.PNG".
                        return series.PREVIEW_IMAGE.ToUpper();
                    }
                }
            }

            return "MX5.PNG";
        }
        //------------------------
        public string GetBL2DeviceImage(string Mx5BL2Pid)
        {
            // Compares the bare PID string, with no "0980" prefix, against the bl2 entries, then
            // the bl3 VRS entries, then the rfiddual and fingerprint lists by PID alone, and
            // returns the first hit. Images read from the file come back in their stored casing,
            // unlike the uppercased results of GetDeviceImage(byte[]).
            foreach (Mx5XmlConfigBL2HwPid data in BL2HwPids)
            {
                if (String.Compare(data.PID, Mx5BL2Pid) == 0)
                {
                    return data.PREVIEW_IMAGE;
                }
            }
            foreach (Mx5XmlConfigBL3VRSHwPid data in BL3VrsHwPids)
            {
                if (String.Compare(data.PID, Mx5BL2Pid) == 0)
                {
                    return data.PREVIEW_IMAGE;
                }
            }
            if (RFIDDualDevices != null)
            {
                foreach (Mx5XmlConfigDeviceVidPid data in RFIDDualDevices)
                {
                    if (String.Compare(data.PID, Mx5BL2Pid) == 0)
                    {
                        return "MX5T-RFID.png";
                    }
                }
            }
            if (FPDevices != null)
            {
                foreach (Mx5XmlConfigDeviceVidPid data in FPDevices)
                {
                    if (String.Compare(data.PID, Mx5BL2Pid) == 0)
                    {
                        return "MX5T-RFID-FP.png";
                    }
                }
            }
            return "MX5.PNG";
        }
        //------------------------
        public string GetBL3VrsDeviceImage(string BL3VrsHwPid, byte [] hwid)
        {
            // Searches only the bl3 VRS table, by exact PID string. The first entry with that PID
            // supplies its preview_image.
            foreach (Mx5XmlConfigBL3VRSHwPid data in BL3VrsHwPids)
            {
                if (String.Compare(data.PID, BL3VrsHwPid) == 0)
                {
                    return data.PREVIEW_IMAGE;
                }
            }
            return "MX5.PNG";
        }
        //------------------------
        public string GetDeviceImage(uint Pid)
        {
            // Turns Pid into the four-digit key of its low 16 bits. It tries the first PID
            // definition with that key, which yields an image only if it is old-version, and then
            // the bl2 and bl3 VRS tables. Results are paths under "images\". The old-version path
            // is uppercased, while the two table paths keep the file's casing and use the image
            // element rather than preview_image.
            string BL2Pid;
            // Masking drops the upper 16 bits, so 0x09801A2B and 0x00001A2B give the same key
            // "1A2B". X4 pads small values, so 0x5 gives "0005".
            uint pidval = Pid & 0x0000FFFF;

            BL2Pid = pidval.ToString("X4");

            foreach (Mx5XmlConfigPidDef data in PidDefs ?? new List<Mx5XmlConfigPidDef>())
            {
                if (String.Compare(data.PID, BL2Pid) == 0)
                {
                    // The first PID definition with this key ends the loop whether or not it is
                    // old-version. If it yields no image, the search falls through to the bl2 and
                    // bl3 VRS tables.
                    if (String.Compare(data.OLD_VERSION, "Y") != 0)
                    {
                        break;
                    }
                    string[] oldhwids;
                    oldhwids = data.OLD_HWID.Split(',');
                    if (oldhwids != null)
                    {
                        foreach (Mx5XmlConfigSeries series in Serieses ?? new List<Mx5XmlConfigSeries>())
                        {
                            if (String.Compare(oldhwids[0], series.ID) == 0)
                            {
                                // This branch prefixes and uppercases the series preview_image, so
                                // "p3.png" becomes "IMAGES\P3.PNG".
                                return ("images\\" + series.PREVIEW_IMAGE).ToUpper();
                            }
                        }
                    }
                    break;
                }
            }
            foreach (Mx5XmlConfigBL2HwPid data in BL2HwPids ?? new List<Mx5XmlConfigBL2HwPid>())
            {
                if (String.Compare(data.PID, BL2Pid) == 0)
                {
                    return "images\\" + data.IMAGE;
                }
            }
            foreach (Mx5XmlConfigBL3VRSHwPid data in BL3VrsHwPids ?? new List<Mx5XmlConfigBL3VRSHwPid>())
            {
                if (String.Compare(data.PID, BL2Pid) == 0)
                {
                    return "images\\" + data.IMAGE;
                }
            }
            // The default here is an uppercase ICO path, unlike the "MX5.PNG" default of the
            // byte-array overloads.
            return "IMAGES\\MX5.ICO";
        }
       
        //-----
        public string GetDeviceImage(byte[] hwid1, byte[] hwid2)
        {
            // Needs at least six bytes in each array. It returns the uppercased previewimage
            // attribute of the first group matching the "key1-key2" pair. With no match it returns
            // the pair key itself rather than an image name, so a caller that treats the result as
            // a file name must allow for that.
            if (hwid1 == null || hwid1.Length < 6)
            {
                return "MX5.PNG";
            }
            if (hwid2 == null || hwid2.Length < 6)
            {
                return "MX5.PNG";
            }

            string hwstring1 = System.Text.Encoding.Default.GetString(hwid1, 2, 4);
            string hwstring2 = System.Text.Encoding.Default.GetString(hwid2, 2, 4);

            string hw_string = hwstring1 + "-" + hwstring2;

            foreach (Mx5XmlConfigGroup group in Groups)
            {
                if (group.Equal(new Mx5XmlConfigGroup(hw_string)))
                {
                    return group.PREVIEW_IMAGE.ToUpper();
                }
            }
            return hw_string;

        }
        /// <summary>
        /// Handles the byte array the same way as GetDeviceName(byte[]). A null or short array gets
        /// the default preview path instead of an empty string.
        /// </summary>
        public string GetDevicePreviewImage(byte[] hwid)
        {
            // Every array of six or more bytes, including eight-byte ones, is keyed on bytes 2 to
            // 5, and three-byte arrays get the default path.
            if (hwid == null || hwid.Length < 6)
            {
                return @"IMAGES\TALTARIA.PNG";
            }
            else
            {
                string HwId = Encoding.Default.GetString(hwid, 2, 4);

                if (Serieses != null)
                {
                    foreach (Mx5XmlConfigSeries O in Serieses)
                    {
                        if (string.Compare(HwId, O.ID) == 0)
                        {
                            // Builds a relative path from images\ plus the series file name and
                            // uppercases the whole path. For example "dev.png" becomes
                            // "IMAGES\DEV.PNG", the same casing as the default constant.
                            string str = @"images\" + O.PREVIEW_IMAGE;
                            return str.ToUpper();
                        }
                    }
                }

                // A key that matches no series, and a null series list, both give the same default
                // path as a short array.
                return @"IMAGES\TALTARIA.PNG";
            }
        }

        /// <summary>
        /// Masks Pid to its low 16 bits and formats it as four uppercase hex digits to compare with
        /// blpid. For example, 0x0980ABCD gives "ABCD" and 0x12 gives "0012".
        /// </summary>
        public string GetDevicePreviewImage(uint Pid)
        {
            string[] OldHWIDs;

            // A null PidDefs is replaced by an empty list, so the method then returns the default
            // path.
            foreach (Mx5XmlConfigPidDef D in PidDefs ?? new List<Mx5XmlConfigPidDef>())
            {
                if (string.Compare(D.PID, (Pid & 0xFFFF).ToString("X4")) == 0)
                {

                    // Only old-version entries resolve to an image, through the first series ID
                    // listed in oldhwid.
                    if (string.Compare(D.OLD_VERSION, "Y") == 0)
                    {//old
                        OldHWIDs = D.OLD_HWID.Split(',');
                        if (OldHWIDs != null)
                        {
                            foreach (Mx5XmlConfigSeries S in Serieses ?? new List<Mx5XmlConfigSeries>())
                            {
                                if (string.Compare(OldHWIDs[0], S.ID) == 0)
                                {
                                    string str = @"images\" + S.PREVIEW_IMAGE;
                                    return str.ToUpper();
                                }
                            }
                        }
                    }
                    // The scan stops at the first entry with this PID whether or not it is
                    // old-version. A PID without the "Y" flag, or one whose first oldhwid names no
                    // known series, therefore gets the default image.
                    break;
                }
            }

            return @"IMAGES\TALTARIA.PNG";
        }

        /// <summary>
        /// Both arrays need at least six bytes, and a failure of either gives the default preview.
        /// The key is built from bytes 2..5 of each array, as in GetDeviceName(byte[], byte[]), and
        /// the matching group's previewimage attribute supplies the file name.
        /// </summary>
        public string GetDevicePreviewImage(byte[] hwid1, byte[] hwid2)
        {
            if (hwid1 == null || hwid1.Length < 6)
            {
                return @"IMAGES\TALTARIA.PNG";
            }
            else if (hwid2 == null || hwid2.Length < 6)
            {
                return @"IMAGES\TALTARIA.PNG";
            }
            else
            {
                string HwId1 = Encoding.Default.GetString(hwid1, 2, 4);
                string HwId2 = Encoding.Default.GetString(hwid2, 2, 4);

                string HwIds = HwId1 + "-" + HwId2;
                // Unlike GetDeviceImage(byte[], byte[]), a pair with no matching group gets the
                // default path rather than the pair key.
                foreach (Mx5XmlConfigGroup G in Groups)
                {
                    if (G.Equal(new Mx5XmlConfigGroup(HwIds)))
                    {
                        string str = @"images\" + G.PREVIEW_IMAGE;
                        return str.ToUpper();
                    }
                }

                return @"IMAGES\TALTARIA.PNG";
            }
        }
        //-----
        public string GetChannelName(uint pid)
        {
            // Returns the NAME of the first PID definition whose blpid equals the four hex digits
            // of pid's low 16 bits, followed by two spaces and the digits in parentheses. For
            // example, 0x0980ABCD with the name "Reader" gives "Reader  (ABCD)". No match gives an
            // empty string.
            string pidval = (pid & 0x0000FFFF).ToString("X4");
            foreach (Mx5XmlConfigPidDef def in PidDefs ?? new List<Mx5XmlConfigPidDef>())
            {
                if (String.Compare(pidval, def.PID) == 0)
                {
                    return def.NAME + "  (" + pidval + ")";
                }
            }
            return String.Empty;
        }
        //-----
        public string GetChannelName(byte[] hwid, uint pid)
        {
            // Accepts only a four-byte hardware ID. All four bytes are decoded as text and must
            // equal a hardware entry's ID, while the masked pid must equal that entry's blpid. The
            // first entry that matches both supplies CHANNELS, followed by the pid digits in
            // parentheses.
            if (hwid == null)
            {
                return String.Empty;
            }
            if (hwid.Length != 4)
            {
                return String.Empty;
            }

            string hw_string = System.Text.Encoding.Default.GetString(hwid);
            string pidval = (pid & 0x0000FFFF).ToString("X4");

            foreach (Mx5XmlConfigHardware def in Hardwares)
            {
                if (String.Compare(hw_string, def.HARDWARE_ID) == 0 && String.Compare(pidval, def.USB_ID) == 0)
                {
                    return def.CHANNELS + "  (" + pidval + ")";
                }
            }
            return string.Empty;
        }
        //---------
        public bool CanGroup(List<Mx5XmlConfigHardware> Modules)
        {
            // Joins the modules' hardware IDs with dashes in list order, so IDs "ABCD" and "EFGH"
            // give "ABCD-EFGH". It reports whether any group accepts that string through
            // Mx5XmlConfigGroup.Equal. Null or empty input gives false.
            if (Modules == null)
            {
                return false;
            }
            if (Modules.Count == 0)
            {
                return false;
            }

            string HwdefConcatenated = null;
            foreach (Mx5XmlConfigHardware mod in Modules)
            {
                if (HwdefConcatenated == null)
                {
                    HwdefConcatenated = mod.HARDWARE_ID;
                }
                else
                {
                    HwdefConcatenated = HwdefConcatenated + "-" + mod.HARDWARE_ID;
                }
            }
            // This is null only when every module's HARDWARE_ID is null, because a null ID leaves
            // the string unset and the next module starts it afresh.
            if (HwdefConcatenated == null)
            {
                return false;
            }

            Mx5XmlConfigGroup CompareGroup = new Mx5XmlConfigGroup(HwdefConcatenated);

            foreach (Mx5XmlConfigGroup grp in Groups)
            {
                if (grp.Equal(CompareGroup))
                {
                    return true;
                }
            }
            return false;
        }

        //---------------------------
        public Mx5XmlConfigDeviceChannelControl GetChannelControl(string DeviceName)
        {
            // The name match is case-sensitive and returns the first device entry with that Name
            // attribute. It returns null when there is none or the section is absent.
            if (DeviceChannelControls != null)
            {
                foreach (Mx5XmlConfigDeviceChannelControl dcc in DeviceChannelControls)
                {
                    if (String.Compare(dcc.NAME, DeviceName) == 0)
                    {
                        return dcc;
                    }
                }
            }
            return null;
        }
        //-------------------------
        public Mx5XmlConfigDeviceChannelControl GetChannelControl(byte no)
        {
            // Matches on the numeric value of each entry's IDNbr text, so "07" and "7" both equal
            // 7. Convert.ToByte throws for text that is not a whole number from 0 to 255, and that
            // exception ends the search.
            if (DeviceChannelControls != null)
            {
                foreach (Mx5XmlConfigDeviceChannelControl dcc in DeviceChannelControls)
                {
                    if (Convert.ToByte(dcc.IDNBR) == no)
                    {
                        return dcc;
                    }
                }
            }
            return null;
        }
        //---------------------------
        public byte GetInterfaceNumber(string pid, string vrs)
        {
            // Checks every PID definition whose blpid equals pid, not just the first. Within each,
            // it looks for a channel of type "VRS" whose interface equals vrs and returns that
            // channel's number as a byte. 0xFF means nothing matched, so a configured number of
            // 255 cannot be told apart from a miss.
            if (PidDefs != null)
            {
                foreach (Mx5XmlConfigPidDef pdef in PidDefs)
                {
                    if (String.Compare(pdef.PID, pid) == 0)
                    {
                        if (pdef.CHANNELS != null)
                        {
                            foreach (Mx5XmlConfigPidDefChannel chan in pdef.CHANNELS)
                            {
                                if (String.Compare(chan.TYPE, "VRS") == 0)
                                {
                                    if (String.Compare(chan.INTERFACE, vrs) == 0)
                                    {
                                        // Convert.ToByte throws when the number text is not
                                        // numeric or lies outside 0 to 255.
                                        return Convert.ToByte(chan.NUMBER);
                                    }
                                }
                            }
                        }
 
                    }
                }
 
            }
            return 0xff;
        }
        /// <summary>
        /// Only the first device entry whose IDNbr equals no decides the answer. It returns true
        /// when that entry's ReqDedicatedChan text is exactly "Y", and false otherwise, including
        /// for "y" or a missing element. No matching entry also gives false.
        /// </summary>
        public bool RequireDedicatedChannel(byte no)
        {
            if (DeviceChannelControls != null)
            {
                foreach (Mx5XmlConfigDeviceChannelControl dcc in DeviceChannelControls)
                {
                    if (Convert.ToByte(dcc.IDNBR) == no)
                    {
                        if (String.Compare(dcc.DEDICATED, "Y") == 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }
        //---------------------------
        public bool CanBeDedicatedChannel(byte no)
        {
            // Follows the same first-match rule as RequireDedicatedChannel, but reads the
            // channelattributes entries and their CanBeDedicated value.
            if (ChannelAttributes != null)
            {
                foreach (Mx5XmlConfigChannelAttribute chan in ChannelAttributes)
                {
                    if (Convert.ToByte(chan.IDNBR) == no)
                    {
                        if (String.Compare(chan.DEDICATED, "Y") == 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the first old-version PID definition for the low 16 bits of VidPid that has
        /// matchingPIDs. It expands that list into full values by prefixing "0980" and parsing as
        /// hex, so "0001,00FF" gives 0x09800001 and 0x098000FF. It returns null, not an empty list,
        /// when no such definition exists, so callers must test for null.
        /// </summary>
        public List<uint> GetOldPidList(uint VidPid)
        {
            List<uint> PidExtList = null;

            string pidval = (VidPid & 0x0000FFFF).ToString("X4");

            foreach (Mx5XmlConfigPidDef def in PidDefs ?? new List<Mx5XmlConfigPidDef>())
            {
                if (String.Compare(def.PID, pidval) == 0 && String.Compare(def.OLD_VERSION, "Y") == 0)
                {
                    string[] pidlist = (def.MATCHING_PIDS == null) ? null : def.MATCHING_PIDS.Split(',');
                    if (pidlist != null)
                    {
                        PidExtList = new List<uint>();
                        foreach (string tpid in pidlist)
                        {
                            string pidnew = "0980"+ tpid;
                            // Convert.ToUInt32 with base 16 throws on any entry that is not plain
                            // hex digits, and the exception leaves this method.
                            PidExtList.Add(Convert.ToUInt32(pidnew, 16));
                        }
                        break;
                    }
                }
            }
            return PidExtList;
        }

        /// <summary>
        /// Takes the first PID definition with the masked PID and compares the version for AppId
        /// against each of its channelinfo ver values. Only the text up to and including the last
        /// dot is compared: for "1.2.7" against ver "1.2.0", both prefixes are "1.2.", so they
        /// match and the description is split at dashes. If that definition has no matching ver, or
        /// no channelinfo at all, the method returns null without trying later definitions.
        /// </summary>
        public string[] GetChannelDescriptions(uint AppId, uint VidPid)
        {

            string version;
            int slicePoint;

            version = Mx5UID.GetVersion(AppId);
            string pidval = (VidPid & 0x0000FFFF).ToString("X4");
            // LastIndexOf returns -1 for a version without dots, which makes the slice point 0 and
            // the prefix empty. Such a version then matches any ver that also has no dot.
            slicePoint = version.LastIndexOf('.') + 1;

            if (PidDefs != null)
            {
                foreach (Mx5XmlConfigPidDef def in PidDefs)
                {
                    if (String.Compare(def.PID, pidval) == 0)
                    {
                        //It has a pid match so its an old device
                        if (def.CHANNELDESCS != null)
                        {
                            foreach (Mx5XmlConfigPidDefChannelDesc desc in def.CHANNELDESCS)
                            {
                                int slicePoint1;
                                slicePoint1 = desc.VER.LastIndexOf('.') + 1;

                                if (String.Compare(desc.VER.Substring(0, slicePoint1), version.Substring(0, slicePoint)) == 0)
                                {
                                    if (desc.DESC != null)
                                    {
                                        return desc.DESC.Split('-');
                                    }
                                    return null;
                                }
                            }
                        }
                        return null;
                    }
                }
            }

            return null;
 
        }
        /// <summary>
        /// Filters the output-control descriptions in three steps: by the same version-prefix rule
        /// as the two-argument overload, then by an HW_ID equal to all of HwId decoded as text,
        /// then by a PID equal to the masked hex key. The first full match is split at '|' rather
        /// than at dashes.
        /// </summary>
        public string[] GetChannelDescriptions(uint AppId, byte [] HwId, uint VidPid)
        {
            string version;
            string hardware;
            int slicePoint;

            version = Mx5UID.GetVersion(AppId);
            hardware = System.Text.Encoding.Default.GetString(HwId);
            string pidval = (VidPid & 0x0000FFFF).ToString("X4");

            slicePoint = version.LastIndexOf('.') + 1;

            if (OutputControlDescriptions != null)
            {
                foreach (Mx5XmlConfigOutputControlDescription ocd in OutputControlDescriptions)
                {
                    int slicePoint1;
                    slicePoint1 = ocd.VER.LastIndexOf('.') + 1;
                    if (String.Compare(ocd.VER.Substring(0, slicePoint1),version.Substring(0, slicePoint)) == 0)
                    {
                        if (String.Compare(ocd.HWID, hardware) == 0)
                        {
                            if (String.Compare(ocd.PID, pidval) == 0)
                            {
                                if (ocd.DESC != null)
                                {
                                    return ocd.DESC.Split('|');
                                }
                                return null;
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike the other overloads, the version is the firmware version the series table gives
        /// for HwId, and it is compared exactly. The hardware key is every byte of HwId in hex
        /// without dashes, so {0x0B, 0x2C, 0x01} must match an HW_ID of "0B2C01". The PID is
        /// compared exactly as passed, with no masking or formatting.
        /// </summary>
        public string[] GetChannelDescriptions(byte[] HwId, string in_pid)
        {
            string version;
            string hardware;

            // When no series matches HwId, this yields the fixed default version, so descriptions
            // filed under that version can still be found for unknown hardware.
            version = GetDeviceFirmwareVersion(HwId);
            hardware = System.BitConverter.ToString(HwId).Replace("-", string.Empty);
            string pidval = in_pid;

            if (OutputControlDescriptions != null)
            {
                foreach (Mx5XmlConfigOutputControlDescription ocd in OutputControlDescriptions)
                {
                    if (String.Compare(ocd.VER, version) == 0)
                    {
                        if (String.Compare(ocd.HWID, hardware) == 0)
                        {
                            if (String.Compare(ocd.PID, pidval) == 0)
                            {
                                if (ocd.DESC != null)
                                {
                                    return ocd.DESC.Split('|');
                                }
                                return null;
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Reads only the settings section. Every utilityversion element inside it overwrites
        /// UtilityVersion, and the scan stops at the first settings end tag. The break after the
        /// inner loop also ends the outer scan, so a later settings section is never read.
        /// </summary>
        private void Load_UtilityVersion()
        {
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "settings")
                    {
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "utilityversion")
                            {
                                UtilityVersion = MyReader.ReadString();
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "settings")
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Builds one entry per bl3vrshwpid element, taking PID from its attribute and hwdesc,
        /// image and preview_image from child elements. An entry is added only when its closing tag
        /// is reached, so an exception part-way through drops that entry but keeps the earlier
        /// ones.
        /// </summary>
        private void Load_BL3VrsHwPids()
        {
            BL3VrsHwPids = null;
            Mx5XmlConfigBL3VRSHwPid tmp_pid = null;
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "bl3vrsdefinitions")
                    {
                        // The list is created only on reaching the section, so if the section is
                        // absent BL3VrsHwPids stays null. GetDeviceName(string) and
                        // GetDeviceImage(uint) guard against that with empty lists.
                        BL3VrsHwPids = new List<Mx5XmlConfigBL3VRSHwPid>();
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "bl3vrshwpid")
                            {
                                tmp_pid = new Mx5XmlConfigBL3VRSHwPid();
                                // GetAttribute is read while the reader is still on the start tag;
                                // after the next Read, this element's attributes are no longer
                                // available.
                                tmp_pid.PID = MyReader.GetAttribute("PID");
                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "hwdesc")
                                    {
                                            tmp_pid.HWDESC = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "image")
                                    {
                                            tmp_pid.IMAGE= MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "preview_image")
                                    {
                                        tmp_pid.PREVIEW_IMAGE = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "bl3vrshwpid")
                                    {
                                        BL3VrsHwPids.Add(tmp_pid);
                                        tmp_pid = null;
                                        break;
                                    }
                                }
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "bl3vrsdefinitions")
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Each bl3hwpid element contributes its text as one string. The inner loop has no exit on
        /// the bl3definitions end tag, so it reads to the end of the file and collects every
        /// bl3hwpid element that follows the section's opening tag. The outer loop then ends as
        /// well.
        /// </summary>
        private void Load_BL3HwPids()
        {
            BL3HwPids = new List<string>();
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "bl3definitions")
                    {
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "bl3hwpid")
                            {
                                BL3HwPids.Add(MyReader.ReadString());
                            }
                        }
                    }
                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "bl3definitions")
                    {
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Has the same structure as Load_BL3VrsHwPids, applied to the bl2definitions section and
        /// its bl2hwpid elements, and fills the same three fields plus PID.
        /// </summary>
        private void Load_BL2HwPid()
        {
            BL2HwPids = null;
            Mx5XmlConfigBL2HwPid tmp_pid = null;
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "bl2definitions")
                    {
                        BL2HwPids = new List<Mx5XmlConfigBL2HwPid>();
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "bl2hwpid")
                            {
                                tmp_pid = new Mx5XmlConfigBL2HwPid();
                                tmp_pid.PID = MyReader.GetAttribute("PID");
                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "hwdesc")
                                    {
                                            tmp_pid.HWDESC = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "image")
                                    {
                                            tmp_pid.IMAGE = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "preview_image")
                                    {
                                        tmp_pid.PREVIEW_IMAGE = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "bl2hwpid")
                                    {
                                        BL2HwPids.Add(tmp_pid);
                                        tmp_pid = null;
                                        break;
                                    }
                                }

                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "bl2definitions")
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Reads each hwdefinition inside seriesdefinitions into a series keyed by its ID
        /// attribute. The fields come from the hwdesc, oem, master, mcu, encryption, fwversion,
        /// preview_image and download_speed elements and from numbered module elements.
        /// hwdefinition elements elsewhere, such as under hardware, are not read here, because the
        /// scan runs only between the opening and closing seriesdefinitions tags.
        /// </summary>
        private void Load_Series()
        {
            Serieses = null;
            Mx5XmlConfigSeries tmp_series = null;
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "seriesdefinitions")
                    {
                        // The list is created only on reaching the section, so if the section is
                        // absent Serieses stays null, a case each series lookup checks before
                        // searching.
                        Serieses = new List<Mx5XmlConfigSeries>();
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "hwdefinition")
                            {
                                tmp_series = new Mx5XmlConfigSeries();
                                tmp_series.ID = MyReader.GetAttribute("ID");
                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "hwdesc")
                                    {
                                        tmp_series.HWDESC = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "oem")
                                    {
                                        tmp_series.OEM = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "master")
                                    {
                                        tmp_series.MASTER = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "mcu")
                                    {
                                        tmp_series.MCU = MyReader.ReadString();
                                    }
                                    // Any element whose name contains "module" is treated as a
                                    // numbered flag. For example, "module3" gives index 3 and
                                    // MODULE_TYPE value 2, which is set true only for text exactly
                                    // "Y". A name whose remainder is not an integer makes
                                    // Int32.Parse throw, which sets Error, drops the series being
                                    // read and ends the series load.
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name.Contains("module"))
                                    {
                                        int index = Int32.Parse(MyReader.Name.Replace("module", ""));
                                        tmp_series.SetModuleType((Mx5XmlConfigSeries.MODULE_TYPE)(index - 1), MyReader.ReadString() == "Y");

                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "encryption")
                                    {
                                        tmp_series.ENCRYPTION = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "fwversion")
                                    {
                                        tmp_series.FWVERSION = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "preview_image")
                                    {
                                        tmp_series.PREVIEW_IMAGE = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "download_speed")
                                    {
                                        tmp_series.DOWNLOADSPEED = MyReader.ReadString();
                                    }
                                    // The series is added only here, so every child read in any
                                    // order is already in place when it joins Serieses.
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "hwdefinition")
                                    {
                                        Serieses.Add(tmp_series);
                                        tmp_series = null;
                                        break;
                                    }
                                }
                                                               
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "seriesdefinitions")
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Flattens the hardware section. Each category's Nbr and Desc attributes are copied onto
        /// every hwdefinition inside it, together with the definition's ID and blpid attributes and
        /// its hwdesc and channeldef texts. GetChannelName(byte[], uint) later matches these
        /// entries on ID and blpid.
        /// </summary>
        private void Load_Hardwares()
        {
            Hardwares = new List<Mx5XmlConfigHardware>();
            string catno;
            string ID;
            string USBPID;
            string description;
            Mx5XmlConfigHardware tmp_hw = null;
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "hardware")
                    {
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "category")
                            {
                                // The category attributes are captured before the inner reads move
                                // the reader off the category start tag. They are reused for each
                                // definition until the category end tag.
                                catno = MyReader.GetAttribute("Nbr");
                                description = MyReader.GetAttribute("Desc");
                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "hwdefinition")
                                    {
                                        ID = MyReader.GetAttribute("ID");
                                        USBPID = MyReader.GetAttribute("blpid");
                                        tmp_hw = new Mx5XmlConfigHardware();
                                        tmp_hw.CATEGORY_NO = catno;                             
                                        tmp_hw.CATEGORY_DESC = description;
                                        tmp_hw.HARDWARE_ID = ID;
                                        tmp_hw.USB_ID = USBPID;
                                                                 
                                        while (MyReader.Read())
                                        {
                                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "hwdesc")
                                            {
                                                tmp_hw.HARDWARE_DESC = MyReader.ReadString();
                                            }
                                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "channeldef")
                                            {
                                                tmp_hw.CHANNEL_DESC = MyReader.ReadString();
                                            }
                                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "hwdefinition")
                                            {
                                                Hardwares.Add(tmp_hw);
                                                tmp_hw = null;
                                                break;
                                            }
                                        }
                                    }
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "category")
                                    {
                                        break;
                                    }
                                }
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "hardware")
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Reads each piddefinition into a definition keyed by its blpid attribute. The definition
        /// holds the name, oldversion, oldhwid and matchingPIDs texts, a list of channel entries
        /// and a list of channelinfo descriptions. Both lists stay null when the definition has
        /// none, and GetInterfaceNumber and GetChannelDescriptions check for that.
        /// </summary>
        private void Load_PidDefinitions()
        {
            PidDefs = null;
            Mx5XmlConfigPidDef tmp_pid = null;
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {

                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "piddefinitions")
                    {
                        // PidDefs is created only here. If the file has no piddefinitions it stays
                        // null, and GetDeviceName(string) then returns an empty string for every
                        // input.
                        PidDefs = new List<Mx5XmlConfigPidDef>();
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "piddefinition")
                            {
                                tmp_pid = new Mx5XmlConfigPidDef();
                                tmp_pid.PID = MyReader.GetAttribute("blpid");
                                List<Mx5XmlConfigPidDefChannel> channels = null;
                                List<Mx5XmlConfigPidDefChannelDesc> channelDesc = null;

                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "name")
                                    {
                                        tmp_pid.NAME = MyReader.ReadString();
                                    }
                                    // A channel's interface, number and type children are gathered
                                    // until the channel end tag, and only then is the channel
                                    // added to the definition's list.
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "channel")
                                    {
                                        Mx5XmlConfigPidDefChannel tmp_chan = new Mx5XmlConfigPidDefChannel();
                                        while (MyReader.Read())
                                        {
                                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "interface")
                                            {
                                                if (tmp_chan == null) tmp_chan = new Mx5XmlConfigPidDefChannel();
                                                tmp_chan.INTERFACE = MyReader.ReadString();
                                            }
                                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "number")
                                            {
                                                if (tmp_chan == null) tmp_chan = new Mx5XmlConfigPidDefChannel();
                                                tmp_chan.NUMBER = MyReader.ReadString();
                                            }
                                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "type")
                                            {
                                                if (tmp_chan == null) tmp_chan = new Mx5XmlConfigPidDefChannel();
                                                tmp_chan.TYPE = MyReader.ReadString();
                                            }
                                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "channel")
                                            {
                                                if (channels == null) channels = new List<Mx5XmlConfigPidDefChannel>();
                                                channels.Add(tmp_chan);
                                                tmp_chan = null;
                                                break;
                                            }
                                        }
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "oldversion")
                                    {
                                        tmp_pid.OLD_VERSION = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "oldhwid")
                                    {
                                        tmp_pid.OLD_HWID = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "matchingPIDs")
                                    {
                                        tmp_pid.MATCHING_PIDS = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "channelinfo")
                                    {
                                        if (channelDesc == null) channelDesc = new List<Mx5XmlConfigPidDefChannelDesc>();
                                        // C# evaluates arguments left to right, so ver is read
                                        // while the reader is still on the start tag, and
                                        // ReadString runs after it.
                                        channelDesc.Add(new Mx5XmlConfigPidDefChannelDesc(MyReader.GetAttribute("ver"), MyReader.ReadString()));
                                    }                                    
                                    
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "piddefinition")
                                    {
                                        // Both lists are attached to the definition only at its
                                        // closing tag. channelDesc is declared inside each
                                        // definition's block, so every definition starts with its
                                        // own list.
                                        tmp_pid.CHANNELS = channels;
                                        tmp_pid.CHANNELDESCS = channelDesc;
                                        PidDefs.Add(tmp_pid);
                                        channels = null;
                                        tmp_pid = null;
                                        break;
                                    }
                                }
                                           
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "piddefinitions")
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Reads every group inside each category of groupings. Name, image and previewimage come
        /// from attributes, and the element text is the dash-joined group string that the pair
        /// lookups and CanGroup compare against.
        /// </summary>
        private void Load_Groupings()
        {
            Groups = new List<Mx5XmlConfigGroup>();
            Mx5XmlConfigGroup tmp_group = null;
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "groupings")
                    {
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "category")
                            {
                                string number = MyReader.GetAttribute("Nbr");
                                string description = MyReader.GetAttribute("Desc");
                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "group")
                                    {
                                        tmp_group = new Mx5XmlConfigGroup();
                                        tmp_group.NAME = MyReader.GetAttribute("Name");
                                        tmp_group.IMAGE = MyReader.GetAttribute("image");
                                        tmp_group.PREVIEW_IMAGE = MyReader.GetAttribute("previewimage");
                                        // ReadString leaves the reader on the group end tag, so
                                        // the end-tag check below fires in this same pass and adds
                                        // the group.
                                        tmp_group.GROUP = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "group")
                                    {
                                        Groups.Add(tmp_group);
                                        tmp_group = null;
                                    }
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "category")
                                    {
                                        break;
                                    }
                                }
            
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "groupings")
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Fills one entry per device element inside devicechannelcontrol, with its Name attribute
        /// and its IDNbr, Channels, Independant and ReqDedicatedChan texts. When the section
        /// closes, the outer loop keeps reading to the end of the file instead of stopping, so a
        /// second devicechannelcontrol element would start a fresh list.
        /// </summary>
        private void Load_DeviceChannelControl()
        {
            DeviceChannelControls = null;
            Mx5XmlConfigDeviceChannelControl dev = null;

            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "devicechannelcontrol")
                    {
                        DeviceChannelControls = new List<Mx5XmlConfigDeviceChannelControl>();
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "device")
                            {
                                dev = new Mx5XmlConfigDeviceChannelControl();
                                dev.NAME = MyReader.GetAttribute("Name");
                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "IDNbr")
                                    {
                                        dev.IDNBR = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "Channels")
                                    {
                                        dev.CHANNELS = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "Independant")
                                    {
                                        dev.INDEPENDANT = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "ReqDedicatedChan")
                                    {
                                        dev.DEDICATED = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "device")
                                    {
                                        DeviceChannelControls.Add(dev);
                                        dev = null;
                                        break;
                                    }
                                }                    
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "devicechannelcontrol")
                            {
                                break;
                            }
                        }
                    }
                }
                MyReader.Close();
            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
        /// <summary>
        /// Fills one entry per channel element inside channelattributes, with its Name attribute
        /// and its IDNbr, Shareable and CanBeDedicated texts. CanBeDedicatedChannel reads the IDNbr
        /// and CanBeDedicated values.
        /// </summary>
        private void Load_ChannelAttributes()
        {
            ChannelAttributes = null;
            Mx5XmlConfigChannelAttribute cat = null;
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "channelattributes")
                    {
                        ChannelAttributes = new List<Mx5XmlConfigChannelAttribute>();
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "channel")
                            {
                                cat = new Mx5XmlConfigChannelAttribute();
                                cat.NAME = MyReader.GetAttribute("Name");
                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "IDNbr")
                                    {
                                        cat.IDNBR = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "Shareable")
                                    {
                                        cat.SHAREABLE = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "CanBeDedicated")
                                    {
                                        cat.DEDICATED = MyReader.ReadString();
                                    }
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "channel")
                                    {
                                        ChannelAttributes.Add(cat);
                                        cat = null;
                                        break;
                                    }
                                }                 
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "channelattributes")
                            {
                                break;
                            }
                        }
                    }
                }
                MyReader.Close();

            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        
        }
        /// <summary>
        /// Walks three nesting levels, Version, HW_ID and PID, each identified by its ID attribute.
        /// It stores one flat entry per PID holding all three IDs and the PID element's text. For
        /// example, a Version with ID 1.2.0 holding an HW_ID with ID X, which holds a PID with ID
        /// ABCD and text a|b, gives the entry (1.2.0, X, ABCD, "a|b"), later split at '|'.
        /// </summary>
        private void Load_OutputControlDescriptions()
        {
            OutputControlDescriptions = null;
            Mx5XmlConfigOutputControlDescription ocd = null;
            XmlReader MyReader = null;
            try
            {
                MyReader = XmlReader.Create(Filename);
                while (MyReader.Read())
                {
                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "outputcontroldescriptions")
                    {
                        OutputControlDescriptions = new List<Mx5XmlConfigOutputControlDescription>();
                        while (MyReader.Read())
                        {
                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "Version")
                            {
                                string version = MyReader.GetAttribute("ID");
                                while (MyReader.Read())
                                {
                                    if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "HW_ID")
                                    {
                                        string hwid = MyReader.GetAttribute("ID");
                                        while (MyReader.Read())
                                        {
                                            if (MyReader.NodeType == XmlNodeType.Element && MyReader.Name == "PID")
                                            {
                                                string pid = MyReader.GetAttribute("ID");
                                                // ReadString moves the reader to the PID end tag, so
                                                // the end-tag test right after it succeeds in the
                                                // same pass. If a PID element has child elements,
                                                // ReadString stops at the first one instead, and
                                                // that PID is not stored.
                                                string description = MyReader.ReadString();
                                                if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "PID")
                                                {
                                                    ocd = new Mx5XmlConfigOutputControlDescription(version, hwid, pid, description);
                                                    OutputControlDescriptions.Add(ocd);
                                                    ocd = null;
                                                }
                                            }
                                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "HW_ID")
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "Version")
                                    {
                                        break;
                                    }
                                }
                            }
                            if (MyReader.NodeType == XmlNodeType.EndElement && MyReader.Name == "outputcontroldescriptions")
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                MyReader.Close();

            }
            catch (System.Exception ex)
            {
                Error = -1;
                if (MyReader != null) MyReader.Close();
            }
        }
    }
}
