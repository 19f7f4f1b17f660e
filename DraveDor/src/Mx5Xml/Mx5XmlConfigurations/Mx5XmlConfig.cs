/*
 * Parses an XML hardware configuration file into in-memory lists and answers lookups against them.
 * Load runs eight section loaders in turn. Each loader opens the file again with its own
 * XmlReader, scans forward to its section and fills one list field, so the sections may appear in
 * any order in the file. The public lookups then search those lists by one of three keys: a
 * four-character hardware ID decoded from a byte array, a four-digit uppercase hex product ID
 * masked from a uint, or a dash-joined ID pair matched against groups. Load must run before any
 * lookup, because several lookups iterate PidDefs, Groups or Hardwares without a null check, and
 * those fields stay null until their loaders have run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
    public class Mx5XmlConfig
    {
        /// <summary>
        /// A relative name passed unchanged to every XmlReader.Create call, so the file is looked
        /// up against the process's current directory.
        /// </summary>
        private string Filename;
        private XmlReader Reader;
        private XmlDocument Document;
        /// <summary>
        /// Zero until any loader catches an exception, then -1. Nothing resets it, so one failed
        /// load keeps ERROR true for the life of the object, even across a later successful Load.
        /// </summary>
        private int Error;
        /// <summary>
        /// Text of the utilityversion element inside settings; it stays null when the file has no
        /// such element.
        /// </summary>
        private string UtilityVersion;
        /// <summary>
        /// Series entries from seriesdefinitions, keyed by their ID attribute. It is set to null
        /// when that section is missing, which is why the hardware-ID lookups test it before
        /// iterating.
        /// </summary>
        private List<Mx5XmlConfigSeries> Serieses;
        /// <summary>
        /// Entries from the hardware section, each carrying its enclosing category's Nbr and Desc.
        /// It is assigned outside the try, so after Load it is always a list, empty if the section
        /// is absent.
        /// </summary>
        private List<Mx5XmlConfigHardware> Hardwares;
        /// <summary>
        /// One entry per piddefinition, keyed by the blpid attribute, with optional channel and
        /// channelinfo sub-lists; null when the section is missing.
        /// </summary>
        private List<Mx5XmlConfigPidDef> PidDefs;
        /// <summary>
        /// Groups from the groupings section; like Hardwares, always a list once Load has run.
        /// </summary>
        private List<Mx5XmlConfigGroup> Groups;
        /// <summary>
        /// Entries from devicechannelcontrol, looked up either by device name or by the IDNbr text
        /// parsed as a byte.
        /// </summary>
        private List<Mx5XmlConfigDeviceChannelControl> DeviceChannelControls;
        /// <summary>
        /// Entries from channelattributes; only CanBeDedicatedChannel reads them.
        /// </summary>
        private List<Mx5XmlConfigChannelAttribute> ChannelAttributes;
        /// <summary>
        /// Flattened Version, HW_ID and PID triples with their description text.
        /// </summary>
        private List<Mx5XmlConfigOutputControlDescription> OutputControlDescriptions;
        #region PUBLICs
        /// <summary>
        /// Only the file name is set here; every list and UtilityVersion stay null until Load runs.
        /// </summary>
        public Mx5XmlConfig()
        {
            Filename = "Mx5Config.xml";
        }


        /// <summary>
        /// True once any loader has thrown. The loader that failed keeps whatever entries it had
        /// added before the exception, so lookups may still answer from partial data.
        /// </summary>
        public bool ERROR
        {
            get { return Error != 0 ? true : false; }
        }


        /// <summary>
        /// There is no data dependency between the loaders, because each reads the file on its own
        /// and writes only its own field. A failure in one does not stop the later ones, since each
        /// catches its own exceptions.
        /// </summary>
        public void Load()
        {
            Load_UtilityVersion();
            Load_Series();
            Load_Hardwares();
            Load_PidDefinitions();
            Load_Groupings();
            Load_DeviceChannelControl();
            Load_ChannelAttributes();
            Load_OutputControlDescriptions();        
        }


        /// <summary>
        /// Returns null if Load has not run or the file has no utilityversion element under
        /// settings.
        /// </summary>
        public string GetUtilityVersion()
        {
            return UtilityVersion;
        }


        /// <summary>
        /// Decodes bytes 0..3 with the system's default code page, unlike the name and image
        /// lookups, which take bytes 2..5. The array therefore needs at least four bytes.
        /// </summary>
        public string GetDeviceFirmwareVersion(byte[] hwid)
        {
            string HwId = Encoding.Default.GetString(hwid, 0, 4);

            if (Serieses != null)
            {
                foreach (Mx5XmlConfigSeries O in Serieses)
                {
                    // string.Compare is culture-sensitive and case-sensitive, so the decoded ID
                    // must equal the series ID attribute exactly, letter case included. The first
                    // series that matches wins.
                    if (string.Compare(HwId, O.ID) == 0)
                        return O.FWVERSION;
                }
            }

            // default
            return "0.8.5";
        }

        
        /// <summary>
        /// Needs at least six bytes and reads the ID from bytes 2..5. For example, a six-byte array
        /// whose last four bytes are the ASCII codes of "ABCD" looks up series "ABCD". A null or
        /// shorter array gives an empty string.
        /// </summary>
        public string GetDeviceName(byte[] hwid)
        {
            if (hwid == null || hwid.Length < 6)
            {
                return string.Empty;
            }
            else
            {
                string HwId = Encoding.Default.GetString(hwid, 2, 4);

                if (Serieses != null)
                {
                    foreach (Mx5XmlConfigSeries O in Serieses)
                    {
                        if (string.Compare(HwId, O.ID) == 0)
                            return O.HWDESC;
                    }
                }

                // With no matching series the raw four-character ID is returned, so a well-formed
                // array always yields some displayable text.
                return HwId;
            }
        }

        
        /// <summary>
        /// Builds the key "ID1-ID2" from bytes 2..5 of each array; for example "ABCD" and "EFGH"
        /// give "ABCD-EFGH". This is the same dash-joined form that CanGroup builds from a module
        /// list.
        /// </summary>
        public string GetDeviceName(byte[] hwid1, byte[] hwid2)
        {
            if (hwid1 == null || hwid2 == null || hwid1.Length < 6 || hwid2.Length < 6)
            {
                return string.Empty;
            }
            else
            {
                string HwId1 = Encoding.Default.GetString(hwid1, 2, 4);
                string HwId2 = Encoding.Default.GetString(hwid2, 2, 4);

                string HwIds = HwId1 + "-" + HwId2;
                foreach (Mx5XmlConfigGroup G in Groups)
                {
                    // The key is wrapped in a new group so that matching goes through
                    // Mx5XmlConfigGroup.Equal against each loaded group. The first group that
                    // matches supplies the name.
                    if (G.Equal(new Mx5XmlConfigGroup(HwIds)))
                    {
                        return G.NAME;
                    }
                }

                // No group matched, so the joined key itself is returned as the name.
                return HwIds;
            }
        }


        /// <summary>
        /// Expects an eight-character uppercase hex string made of the fixed prefix "0980" and a
        /// four-digit PID. For example, "0980ABCD" matches a piddefinition whose blpid is "ABCD".
        /// </summary>
        public string GetDeviceName(string VidPid)
        {
            string VPid;
            string[] OldHWIDs;

            if (PidDefs != null)
            {
                foreach (Mx5XmlConfigPidDef pd in PidDefs)
                {
                    VPid = "0980" + pd.PID;
                    if (string.Compare(VPid, VidPid) == 0)
                    {
                        // Only entries flagged oldversion "Y" yield a name. A matching PID without
                        // that flag falls through, and the scan continues with the next entry.
                        if (string.Compare(pd.OLD_VERSION, "Y") == 0)
                        {
                            // oldhwid may list several series IDs separated by commas, but only
                            // the first is looked up; for example "ABCD,EFGH" uses "ABCD".
                            OldHWIDs = pd.OLD_HWID.Split(',');
                            if (OldHWIDs != null && Serieses != null)
                            {
                                foreach (Mx5XmlConfigSeries S in Serieses)
                                {
                                    if (string.Compare(S.ID, OldHWIDs[0]) == 0)
                                    {
                                        return S.HWDESC;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Empty when no old-version PID entry resolves to a known series.
            return string.Empty;
        }


        public string GetDeviceName(string VidPid1, string VidPid2)
        {
            return string.Empty;
        }


        /// <summary>
        /// Handles the byte array the same way as GetDeviceName(byte[]). A null or short array gets
        /// the default preview path instead of an empty string.
        /// </summary>
        public string GetDevicePreviewImage(byte[] hwid)
        {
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

                // Without a matching series this returns the default preview path.
                return @"IMAGES\TALTARIA.PNG";
            }
        }

        
        /// <summary>
        /// Same lookup as GetDevicePreviewImage(byte[]), but it returns the series IMAGE entry and
        /// defaults to the .ICO path.
        /// </summary>
        public string GetDeviceImage(byte[] hwid)
        {
            if (hwid == null || hwid.Length < 6)
            {
                return @"IMAGES\TALTARIA.ICO";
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
                            string str = @"images\" + O.IMAGE;
                            return str.ToUpper();
                        }
                    }
                }

                return HwId;
            }
        }

        
        /// <summary>
        /// Masks Pid to its low 16 bits and formats it as four uppercase hex digits to compare with
        /// blpid. For example, 0x0980ABCD gives "ABCD" and 0x12 gives "0012".
        /// </summary>
        public string GetDevicePreviewImage(uint Pid)
        {
            string[] OldHWIDs;

            foreach (Mx5XmlConfigPidDef D in PidDefs ?? new List<Mx5XmlConfigPidDef>())
            {
                if (string.Compare(D.PID, (Pid & 0xFFFF).ToString("X4")) == 0)
                {

                    // Only old-version entries resolve to an image, through the first series ID
                    // listed in oldhwid.
                    if (string.Compare(D.OLD_VERSION, "Y") == 0)
                    {//old
                        OldHWIDs = D.OLD_HWID.Split(',');
                        if (OldHWIDs != null && Serieses != null)
                        {
                            foreach (Mx5XmlConfigSeries S in Serieses)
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
        /// Counterpart of GetDevicePreviewImage(uint) that returns the series IMAGE entry and
        /// defaults to the .ICO path.
        /// </summary>
        public string GetDeviceImage(uint Pid)
        {
            string[] OldHWIDs;

            foreach (Mx5XmlConfigPidDef D in PidDefs)
            {
                if (string.Compare(D.PID, (Pid & 0xFFFF).ToString("X4")) == 0)
                {

                    if (string.Compare(D.OLD_VERSION, "Y") == 0)
                    {//old
                        OldHWIDs = D.OLD_HWID.Split(',');
                        if (OldHWIDs != null)
                        {
                            foreach (Mx5XmlConfigSeries S in Serieses)
                            {
                                if (string.Compare(OldHWIDs[0], S.ID) == 0)
                                {
                                    string str = @"images\" + S.IMAGE;
                                    return str.ToUpper();
                                }
                            }
                        }
                    }
                    break;
                }
            }

            return @"IMAGES\TALTARIA.ICO";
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
                foreach (Mx5XmlConfigGroup G in Groups)
                {
                    if (G.Equal(new Mx5XmlConfigGroup(HwIds)))
                    {
                        string str = @"images\" + G.PREVIEW_IMAGE;
                        return str.ToUpper();
                    }
                }

                // No group matched, so the default preview path is returned.
                return @"IMAGES\TALTARIA.PNG";
            }
        }

        
        /// <summary>
        /// Same as the two-array preview lookup, but it uses the group's image attribute and the
        /// .ICO default.
        /// </summary>
        public string GetDeviceImage(byte[] hwid1, byte[] hwid2)
        {
            if (hwid1 == null || hwid1.Length < 6)
            {
                return @"IMAGES\TALTARIA.ICO";
            }
            else if (hwid2 == null || hwid2.Length < 6)
            {
                return @"IMAGES\TALTARIA.ICO";
            }
            else
            {
                string HwId1 = Encoding.Default.GetString(hwid1, 2, 4);
                string HwId2 = Encoding.Default.GetString(hwid2, 2, 4);

                string HwIds = HwId1 + "-" + HwId2;
                foreach (Mx5XmlConfigGroup G in Groups)
                {
                    if (G.Equal(new Mx5XmlConfigGroup(HwIds)))
                    {
                        string str = @"images\" + G.IMAGE;
                        return str.ToUpper();
                    }
                }

                return HwIds;
            }
        }

        
        /// <summary>
        /// Formats the low 16 bits of pid as four uppercase hex digits and returns the first PID
        /// entry's name with that code appended after two spaces. For example, name "Widget" and
        /// pid 0x0980ABCD give "Widget  (ABCD)".
        /// </summary>
        public string GetChannelName(uint pid)
        {
            string Pid = (pid & 0xffffu).ToString("X4");
            foreach (Mx5XmlConfigPidDef D in PidDefs ?? new List<Mx5XmlConfigPidDef>())
            {
                if (string.Compare(Pid, D.PID) == 0)
                {
                    return D.NAME + "  (" + Pid + ")";
                }
            }

            return string.Empty;
        }

        
        /// <summary>
        /// The whole array is decoded as the hardware ID, so it must be exactly four bytes, not the
        /// six-byte form whose ID sits at offset 2. Any other length gives an empty string.
        /// </summary>
        public string GetChannelName(byte[] hwid, uint pid)
        {
            if (hwid == null || hwid.Length != 4)
            {
                return string.Empty;
            }
            else
            {
                string HardwareId = Encoding.Default.GetString(hwid);
                string Pid = (pid & 0xffffu).ToString("X4");

                foreach (Mx5XmlConfigHardware H in Hardwares)
                {
                    // Both keys must match: the hwdefinition ID attribute, and its blpid
                    // attribute, which the loader stores as USB_ID.
                    if ((string.Compare(HardwareId, H.HARDWARE_ID) == 0)
                        && (string.Compare(Pid, H.USB_ID) == 0))
                        return H.CHANNELS + "  (" + Pid + ")";
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// Joins the modules' HARDWARE_IDs with "-" in list order and asks whether any loaded group
        /// equals that key. For example, "ABCD" then "EFGH" give "ABCD-EFGH". The key follows the
        /// list order, and whether order matters is decided by Mx5XmlConfigGroup.Equal.
        /// </summary>
        public bool CanGroup(List<Mx5XmlConfigHardware> Modules)
        {
            if (Modules == null || Modules.Count == 0)
            {
                return false;
            }
            else
            {
                string HwIds = null;
                foreach (Mx5XmlConfigHardware H in Modules)
                {
                    if (HwIds == null)
                    {
                        HwIds = H.HARDWARE_ID;
                    }
                    else
                    {
                        HwIds = HwIds + "-" + H.HARDWARE_ID;
                    }
                }

                // HwIds stays null only when every module's HARDWARE_ID is null. Null IDs before
                // the first non-null one are skipped, while later ones append a bare "-".
                if(HwIds == null)
                {   
                    return false;
                }
                else
                {
                    Mx5XmlConfigGroup G = new Mx5XmlConfigGroup(HwIds);
                    foreach (Mx5XmlConfigGroup D in Groups)
                    {
                        if (D.Equal(G))
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }    
        }
   

        /// <summary>
        /// Exact, case-sensitive match on the device element's Name attribute. Returns null when
        /// nothing matches or the section is absent.
        /// </summary>
        public Mx5XmlConfigDeviceChannelControl GetChannelControl(string DeviceName)
        {
            if (DeviceChannelControls != null)
            {
                foreach (Mx5XmlConfigDeviceChannelControl C in DeviceChannelControls)
                {
                    if (string.Compare(C.NAME, DeviceName) == 0)
                    {
                        return C;
                    }
                }
            }

            return null;
        }

        
        public Mx5XmlConfigDeviceChannelControl GetChannelControl(byte no)
        {
            byte Nbr;

            if (DeviceChannelControls != null)
            {
                foreach (Mx5XmlConfigDeviceChannelControl C in DeviceChannelControls)
                {
                    // IDNbr text is parsed as a decimal byte. A missing IDNbr converts to 0, so
                    // such an entry answers for number 0, and text that is not a number from 0 to
                    // 255 makes Convert.ToByte throw.
                    Nbr = System.Convert.ToByte(C.IDNBR);
                    if (Nbr == no)
                    {
                        return C;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// pid is compared as given, with no masking or formatting, so it must already be in the
        /// blpid attribute's exact form. vrs must equal a channel's interface text.
        /// </summary>
        public byte GetInterfaceNumber(string pid, string vrs)
        {
            if (PidDefs != null)
            {
                foreach (Mx5XmlConfigPidDef P in PidDefs)
                {
                    if ((string.Compare(P.PID, pid) == 0) && (P.CHANNELS != null))
                    {
                        foreach (Mx5XmlConfigPidDefChannel C in P.CHANNELS)
                        {
                            // Only channels whose type is exactly "VRS" count. The number element
                            // of the first match, parsed as a decimal byte, is the result.
                            if ((string.Compare(C.TYPE, "VRS") == 0) && (string.Compare(C.INTERFACE, vrs) == 0))
                                return System.Convert.ToByte(C.NUMBER);
                        }
                    }
                }
            }

            // 0xFF signals that no matching VRS channel was found.
            return 0xFF;
        }


        /// <summary>
        /// Reads the ReqDedicatedChan value that the loader stores in DEDICATED. Only the exact
        /// string "Y" means true, and a number with no entry gives false.
        /// </summary>
        public bool RequireDedicatedChannel(byte no)
        {
            byte Nbr;

            if (DeviceChannelControls != null)
            {
                foreach (Mx5XmlConfigDeviceChannelControl C in DeviceChannelControls)
                {
                    Nbr = System.Convert.ToByte(C.IDNBR);
                    if (Nbr == no)
                    {
                        return (string.Compare(C.DEDICATED, "Y") == 0) ? true : false;
                    }
                }
            }

            return false;
        }

        
        /// <summary>
        /// Matches the same way as RequireDedicatedChannel, but against channelattributes, whose
        /// CanBeDedicated element fills DEDICATED.
        /// </summary>
        public bool CanBeDedicatedChannel(byte no)
        {
            byte Nbr;

            if (ChannelAttributes != null)
            {
                foreach (Mx5XmlConfigChannelAttribute C in ChannelAttributes)
                {
                    Nbr = System.Convert.ToByte(C.IDNBR);
                    if (Nbr == no)
                    {
                        return (string.Compare(C.DEDICATED, "Y") == 0) ? true : false;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Looks up the masked PID. For the first entry with that PID and oldversion "Y", each
        /// comma-separated matchingPIDs item is prefixed with "0980" and parsed as hex. For
        /// example, "00A1,00A2" gives 0x098000A1 and 0x098000A2.
        /// </summary>
        public List<uint> GetOldPidList(uint VidPid)
        {
            List<uint> VidPidList = null;
            string Pid = (VidPid & 0xffff).ToString("X4");
            string[] MatchingPIDs;
            string New;
            foreach (Mx5XmlConfigPidDef pd in PidDefs ?? new List<Mx5XmlConfigPidDef>())
            {
                if (string.Compare(pd.PID, Pid) == 0)
                {
                    if (string.Compare(pd.OLD_VERSION, "Y") == 0)
                    {//old
                        MatchingPIDs = (pd.MATCHING_PIDS == null) ? null : pd.MATCHING_PIDS.Split(',');
                        if (MatchingPIDs != null)
                        {
                            VidPidList = new List<uint>();
                            foreach (String P in MatchingPIDs)
                            {
                                New = "0980" + P.ToString();
                                VidPidList.Add(Convert.ToUInt32(New, 16));
                            }
                        }
                        // Only an old-version match stops the scan; entries with the same PID but
                        // no flag are skipped and scanning goes on.
                        break;
                    }
                }
            }

            // Returns null, not an empty list, when no old-version entry has this PID.
            return VidPidList;
        }


        /// <summary>
        /// Ver comes from Mx5UID.GetVersion(AppId). Only the first piddefinition with the masked
        /// PID is examined, and its channelinfo whose ver attribute equals Ver supplies the text
        /// split on '-'. For example, "IN1-IN2-OUT" gives three names.
        /// </summary>
        public string[] GetChannelDescriptions(uint AppId, uint VidPid)
        {
            string Ver = Mx5UID.GetVersion(AppId);
            string Pid = (VidPid & 0xffff).ToString("X4");

            if (PidDefs != null)
            {
                foreach (Mx5XmlConfigPidDef P in PidDefs)
                {
                    if (string.Compare(P.PID, Pid) == 0)
                    {
                        if (P.CHANNELDESCS != null)
                        {
                            foreach (Mx5XmlConfigPidDefChannelDesc C in P.CHANNELDESCS)
                            {
                                if (string.Compare(C.VER, Ver) == 0)
                                {
                                    return (C.DESC == null) ? null : C.DESC.Split('-');
                                }
                            }
                        }

                        // Once the PID is found the method ends here even if no channelinfo
                        // version matched, so later entries with the same PID are never consulted.
                        return null;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// All three keys must match an output control entry: Ver from Mx5UID.GetVersion, the
        /// hardware ID decoded from the whole HwId array, and the masked four-digit PID.
        /// </summary>
        public string[] GetChannelDescriptions(uint AppId, byte[] HwId, uint VidPid)
        {
            string Ver = Mx5UID.GetVersion(AppId);
            string Hw = Encoding.Default.GetString(HwId);
            string Pid = (VidPid & 0xffff).ToString("X4");

            if (OutputControlDescriptions != null)
            {
                foreach (Mx5XmlConfigOutputControlDescription OCD in OutputControlDescriptions)
                {
                    if (string.Compare(OCD.VER, Ver) == 0
                        && string.Compare(OCD.HWID, Hw) == 0
                        && string.Compare(OCD.PID, Pid) == 0)
                    {
                        // Output descriptions are split on '|', unlike the '-' used for
                        // channelinfo text. For example, "Left|Right" gives two entries.
                        return (OCD.DESC == null) ? null : OCD.DESC.Split('|');
                    }
                }
            }

            return null;
        }
        #endregion PUBLICs


        #region PRIVATEs
        /// <summary>
        /// Reads the first settings element and takes the text of its utilityversion children. If
        /// several appear before &lt;/settings&gt;, the last one wins.
        /// </summary>
        private void Load_UtilityVersion()
        {
            XmlReader Reader = null;
            try
            {
                Reader = XmlReader.Create(Filename);
                while (Reader.Read())
                {
                    if (Reader.NodeType == XmlNodeType.Element
                        && Reader.Name == "settings")
                    {
                        while (Reader.Read())
                        {
                            if (Reader.NodeType == XmlNodeType.Element
                                && Reader.Name == "utilityversion")
                            {
                                UtilityVersion = Reader.ReadString();
                            }

                            if (Reader.NodeType == XmlNodeType.EndElement
                                && Reader.Name == "settings")
                            {
                                break;
                            }
                        }

                        // Only the first settings element is read; the outer scan stops after it.
                        break;
                    }
                }
                Reader.Close();
            }
            catch (Exception ex)
            {
                // The exception is swallowed, and only Error records that loading failed.
                Error = -1;
                if (Reader != null) Reader.Close();
            }
        }


        /// <summary>
        /// Builds Serieses from each hwdefinition under seriesdefinitions, taking its ID attribute
        /// and the text of the known child elements. Unknown children are ignored.
        /// </summary>
        private void Load_Series()
        {
            // Reset to null so that a file without seriesdefinitions leaves the hardware-ID
            // lookups on their default answers.
            Serieses = null;
            Mx5XmlConfigSeries Series = null;
            XmlReader Reader = null;
            try
            {
                Reader = XmlReader.Create(Filename);
                while (Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.Element)
                        && (Reader.Name == @"seriesdefinitions"))
                    {
                        Serieses = new List<Mx5XmlConfigSeries>();

                        while (Reader.Read())
                        {
                            if ((Reader.NodeType == XmlNodeType.Element)
                                && (Reader.Name == @"hwdefinition"))
                            {
                                Series = new Mx5XmlConfigSeries();

                                // Attributes must be read while the reader sits on the start tag,
                                // because the inner loop below moves it away.
                                Series.ID = Reader.GetAttribute("ID");

                                while (Reader.Read())
                                {
                                    if ((Reader.NodeType == XmlNodeType.Element))
                                    {
                                        if (string.Compare(Reader.Name, @"hwdesc") == 0)
                                        {
                                            // ReadString returns the element's text and leaves the
                                            // reader on its end tag. The name tests that follow
                                            // therefore see the same name and do not fire again.
                                            Series.HWDESC = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"oem") == 0)
                                        {
                                            Series.OEM = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"master") == 0)
                                        {
                                            Series.MASTER = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"mcu") == 0)
                                        {
                                            Series.MCU = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"pincount") == 0)
                                        {
                                            Series.PINCOUNT = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"pidlist") == 0)
                                        {
                                            Series.PIDLIST = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"image") == 0)
                                        {
                                            Series.IMAGE = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"preview_image") == 0)
                                        {
                                            Series.PREVIEW_IMAGE = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"fwversion") == 0)
                                        {
                                            Series.FWVERSION = Reader.ReadString();
                                        }
                                    }
                                    else if ((Reader.NodeType == XmlNodeType.EndElement)
                                        && (Reader.Name == @"hwdefinition"))
                                    {
                                        // An entry is added only at </hwdefinition>. If the file
                                        // ends first, the partly read series is dropped.
                                        Serieses.Add(Series);
                                        Series = null;
                                        break;
                                    }
                                }
                            }

                            // Checked after each child pass so that the loop ends at the close of
                            // the section instead of reading on.
                            if ((Reader.NodeType == XmlNodeType.EndElement)
                                && (Reader.Name == @"seriesdefinitions"))
                            {
                                break;
                            }
                        }

                        break;
                    }
                }
                Reader.Close();
            }
            catch (Exception ex)
            {
                Error = -1;
                if (Reader != null) Reader.Close();
            }
        }

        
        /// <summary>
        /// Each category's Nbr and Desc are copied into every hwdefinition inside it. hwdefinition
        /// elements under seriesdefinitions are not picked up here, because matching only starts
        /// inside the hardware element.
        /// </summary>
        private void Load_Hardwares()
        {
            Hardwares = new List<Mx5XmlConfigHardware>();

            string CategoryNbr, HardwareId, ProductId, CategoryDesc;

            Mx5XmlConfigHardware Hw = null;
            XmlReader Reader = null;
            try
            {
                Reader = XmlReader.Create(Filename);
                while (Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.Element)
                        && (Reader.Name == @"hardware"))
                    {
                        while (Reader.Read())
                        {
                            if ((Reader.NodeType == XmlNodeType.Element)
                                && (Reader.Name == @"category"))
                            {
                                CategoryNbr = Reader.GetAttribute("Nbr");
                                CategoryDesc = Reader.GetAttribute("Desc");

                                while (Reader.Read())
                                {
                                    if ((Reader.NodeType == XmlNodeType.Element)
                                        && (Reader.Name == @"hwdefinition"))
                                    {
                                        HardwareId = Reader.GetAttribute("ID");
                                        // blpid becomes USB_ID, which GetChannelName(byte[], uint)
                                        // compares with the masked PID.
                                        ProductId = Reader.GetAttribute("blpid");

                                        Hw = new Mx5XmlConfigHardware();
                                        Hw.CATEGORY_NO = CategoryNbr;
                                        Hw.CATEGORY_DESC = CategoryDesc;
                                        Hw.HARDWARE_ID = HardwareId;
                                        Hw.USB_ID = ProductId;

                                        while (Reader.Read())
                                        {
                                            if ((Reader.NodeType == XmlNodeType.Element))
                                            {
                                                if (string.Compare(Reader.Name, @"hwdesc") == 0)
                                                {
                                                    Hw.HARDWARE_DESC = Reader.ReadString();
                                                }
                                                else if (string.Compare(Reader.Name, @"channeldef") == 0)
                                                {
                                                    // The channeldef text is stored as CHANNEL_DESC; an
                                                    // hwdef with neither child keeps only its
                                                    // attributes.
                                                    Hw.CHANNEL_DESC = Reader.ReadString();
                                                }
                                            }
                                            else if ((Reader.NodeType == XmlNodeType.EndElement)
                                                && (Reader.Name == @"hwdefinition"))
                                            {
                                                Hardwares.Add(Hw);
                                                Hw = null;
                                                break;
                                            }
                                        }
                                    }

                                    // Closing a category hands control back to the hardware-level
                                    // loop, which looks for the next category.
                                    if ((Reader.NodeType == XmlNodeType.EndElement)
                                        && (Reader.Name == @"category"))
                                    {
                                        break;
                                    }
                                }
                            }

                            if ((Reader.NodeType == XmlNodeType.EndElement)
                                && (Reader.Name == @"hardware"))
                            {
                                break;
                            }
                        }

                        break;
                    }
                }
                Reader.Close();
            }
            catch (Exception ex)
            {
                Error = -1;
                if (Reader != null) Reader.Close();
            }
        }
        
        
        /// <summary>
        /// Builds one entry per piddefinition with two optional sub-lists: channel elements
        /// (interface, number, type) and channelinfo texts keyed by ver. Each sub-list stays null
        /// when its elements are absent, which GetInterfaceNumber and GetChannelDescriptions test
        /// for.
        /// </summary>
        private void Load_PidDefinitions()
        {
            PidDefs = null;
            Mx5XmlConfigPidDef Pid = null;
            XmlReader Reader = null;
            try
            {
                Reader = XmlReader.Create(Filename);
                while (Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.Element)
                        && (Reader.Name == @"piddefinitions"))
                    {
                        PidDefs = new List<Mx5XmlConfigPidDef>();

                        while (Reader.Read())
                        {
                            if ((Reader.NodeType == XmlNodeType.Element)
                                && (Reader.Name == @"piddefinition"))
                            {
                                Pid = new Mx5XmlConfigPidDef();
                                Pid.PID = Reader.GetAttribute("blpid");

                                // Declared per piddefinition so that one entry's channels and
                                // descriptions never carry over into the next.
                                List<Mx5XmlConfigPidDefChannel> Channels = null;
                                List<Mx5XmlConfigPidDefChannelDesc> ChannelDescs = null;

                                while (Reader.Read())
                                {
                                    if ((Reader.NodeType == XmlNodeType.Element))
                                    {
                                        if (string.Compare(Reader.Name, @"name") == 0)
                                        {
                                            Pid.NAME = Reader.ReadString();
                                        }

                                        // A channel element gets its own inner loop that reads
                                        // interface, number and type until </channel>, then
                                        // appends the channel to this entry's list.
                                        if (string.Compare(Reader.Name, @"channel") == 0)
                                        {
                                            Mx5XmlConfigPidDefChannel Channel = new Mx5XmlConfigPidDefChannel();

                                            while (Reader.Read())
                                            {
                                                if ((Reader.NodeType == XmlNodeType.Element))
                                                {
                                                    if (string.Compare(Reader.Name, @"interface") == 0)
                                                    {
                                                        if (Channel == null)
                                                        {
                                                            Channel = new Mx5XmlConfigPidDefChannel();
                                                        }
                                                        Channel.INTERFACE = Reader.ReadString();
                                                    }
                                                    else if (string.Compare(Reader.Name, @"number") == 0)
                                                    {
                                                        if (Channel == null)
                                                        {
                                                            Channel = new Mx5XmlConfigPidDefChannel();
                                                        }
                                                        Channel.NUMBER = Reader.ReadString();
                                                    }
                                                    else if (string.Compare(Reader.Name, @"type") == 0)
                                                    {
                                                        if (Channel == null)
                                                        {
                                                            Channel = new Mx5XmlConfigPidDefChannel();
                                                        }
                                                        Channel.TYPE = Reader.ReadString();
                                                    }
                                                }
                                                else if ((Reader.NodeType == XmlNodeType.EndElement)
                                                    && (Reader.Name == @"channel"))
                                                {
                                                    if (Channels == null)
                                                    {
                                                        Channels = new List<Mx5XmlConfigPidDefChannel>();
                                                    }
                                                    Channels.Add(Channel);
                                                    Channel = null;
                                                    break;
                                                }
                                            }
                                        }
                                        else if (string.Compare(Reader.Name, @"oldversion") == 0)
                                        {
                                            // Stored as raw text; the lookups treat only the exact
                                            // value "Y" as old-version.
                                            Pid.OLD_VERSION = Reader.ReadString();
                                        }
                                        else if (string.Compare(Reader.Name, @"oldhwid") == 0)
                                        {
                                            Pid.OLD_HWID = Reader.ReadString();
                                        }
                                        else if (string.Compare(Reader.Name, @"matchingPIDs") == 0)
                                        {
                                            // Comma-separated four-digit PIDs, expanded into full
                                            // values by GetOldPidList.
                                            Pid.MATCHING_PIDS = Reader.ReadString();
                                        }
                                        else if (string.Compare(Reader.Name, @"channelinfo") == 0)
                                        {
                                            if (ChannelDescs == null)
                                            {
                                                ChannelDescs = new List<Mx5XmlConfigPidDefChannelDesc>();
                                            }
                                            // The ver attribute is fetched before ReadString moves
                                            // the reader off the start tag. This relies on C#'s
                                            // left-to-right evaluation of arguments.
                                            ChannelDescs.Add(new Mx5XmlConfigPidDefChannelDesc(Reader.GetAttribute("ver"), 
                                                                                                Reader.ReadString()));
                                        }
                                    }
                                    else if ((Reader.NodeType == XmlNodeType.EndElement)
                                        && (Reader.Name == @"piddefinition"))
                                    {
                                        // Sub-lists are attached only at </piddefinition>, so an
                                        // entry cut off by the end of the file is not added.
                                        Pid.CHANNELS = Channels;
                                        Pid.CHANNELDESCS = ChannelDescs;
                                        PidDefs.Add(Pid);
                                        Channels = null;
                                        Pid = null;
                                        break;
                                    }
                                }
                            }

                            if ((Reader.NodeType == XmlNodeType.EndElement)
                                && (Reader.Name == @"piddefinitions"))
                            {
                                break;
                            }
                        }

                        break;
                    }
                }
                Reader.Close();
            }
            catch (Exception ex)
            {
                Error = -1;
                if (Reader != null) Reader.Close();
            }
        }


        /// <summary>
        /// Each group takes its name, image and previewimage from attributes and its member key
        /// from the element text, which Mx5XmlConfigGroup.Equal later compares.
        /// </summary>
        private void Load_Groupings()
        {
            Groups = new List<Mx5XmlConfigGroup>();
            Mx5XmlConfigGroup Grp = null;
            XmlReader Reader = null;
            try
            {
                Reader = XmlReader.Create(Filename);
                while (Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.Element)
                        && (Reader.Name == @"groupings"))
                    {
                        while (Reader.Read())
                        {
                            if ((Reader.NodeType == XmlNodeType.Element)
                                && (Reader.Name == @"category"))
                            {
                                string CategoryNbr, CategoryDesc;
                                CategoryNbr = Reader.GetAttribute("Nbr");
                                CategoryDesc = Reader.GetAttribute("Desc");

                                while (Reader.Read())
                                {
                                    if ((Reader.NodeType == XmlNodeType.Element)
                                        && (Reader.Name == @"group"))
                                    {
                                        Grp = new Mx5XmlConfigGroup();
                                        Grp.NAME = Reader.GetAttribute("Name");
                                        Grp.IMAGE = Reader.GetAttribute("image");
                                        Grp.PREVIEW_IMAGE = Reader.GetAttribute("previewimage");
                                        // ReadString leaves the reader on </group>, so the
                                        // end-element test just below fires in the same pass and
                                        // adds the group.
                                        Grp.GROUP = Reader.ReadString();
                                    }

                                    if ((Reader.NodeType == XmlNodeType.EndElement)
                                        && (Reader.Name == @"group"))
                                    {
                                        Groups.Add(Grp);
                                        Grp = null;
                                    }

                                    if ((Reader.NodeType == XmlNodeType.EndElement)
                                        && (Reader.Name == @"category"))
	                                {
                                        break;
	                                }
                                }
                            }

                            if ((Reader.NodeType == XmlNodeType.EndElement)
                                && (Reader.Name == @"groupings"))
                            {
                                break;
                            }
                        }

                        break;
                    }
                }
                Reader.Close();
            }
            catch (Exception ex)
            {
                Error = -1;
                if (Reader != null) Reader.Close();
            }
        }


        /// <summary>
        /// Each device entry gets its Name attribute plus the text of its IDNbr, Channels,
        /// Independant and ReqDedicatedChan children. The last is stored as DEDICATED.
        /// </summary>
        private void Load_DeviceChannelControl()
        {
            DeviceChannelControls = null;
            Mx5XmlConfigDeviceChannelControl DeviceChannelControl = null;
            XmlReader Reader = null;
            try
            {
                Reader = XmlReader.Create(Filename);
                while (Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.Element)
                        && (Reader.Name == @"devicechannelcontrol"))
                    {
                        DeviceChannelControls = new List<Mx5XmlConfigDeviceChannelControl>();
                        while (Reader.Read())
                        {
                            if ((Reader.NodeType == XmlNodeType.Element)
                                && (Reader.Name == @"device"))
                            {
                                DeviceChannelControl = new Mx5XmlConfigDeviceChannelControl();
                                DeviceChannelControl.NAME = Reader.GetAttribute("Name");

                                while (Reader.Read())
                                {
                                    if ((Reader.NodeType == XmlNodeType.Element))
                                    {
                                        if (string.Compare(Reader.Name, @"IDNbr") == 0)
                                        {
                                            DeviceChannelControl.IDNBR = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"Channels") == 0)
                                        {
                                            DeviceChannelControl.CHANNELS = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"Independant") == 0)
                                        {
                                            DeviceChannelControl.INDEPENDANT = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"ReqDedicatedChan") == 0)
                                        {
                                            DeviceChannelControl.DEDICATED = Reader.ReadString();
                                        }
                                    }
                                    else if ((Reader.NodeType == XmlNodeType.EndElement)
                                        && (Reader.Name == @"device"))
                                    {
                                        // A device is added only at its end tag, so a device
                                        // element cut off by the end of the file is lost.
                                        DeviceChannelControls.Add(DeviceChannelControl);
                                        DeviceChannelControl = null;
                                        break;
                                    }
                                }
                            }

                            if ((Reader.NodeType == XmlNodeType.EndElement)
                                && (Reader.Name == @"devicechannelcontrol"))
                            {
                                break;
                            }
                        }
                    }
                }
                Reader.Close();
            }
            catch (Exception ex)
            {
                Error = -1;
                if (Reader != null) Reader.Close();
            }
        }
        
        
        /// <summary>
        /// Each channel entry gets its Name plus IDNbr, Shareable and CanBeDedicated. The channel
        /// elements inside piddefinitions are not read here, because matching only starts inside
        /// channelattributes.
        /// </summary>
        private void Load_ChannelAttributes()
        {
            ChannelAttributes = null;
            Mx5XmlConfigChannelAttribute ChannelAttribute = null;
            XmlReader Reader = null;
            try
            {
                Reader = XmlReader.Create(Filename);
                while (Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.Element)
                        && (Reader.Name == @"channelattributes"))
                    {
                        ChannelAttributes = new List<Mx5XmlConfigChannelAttribute>();
                        while (Reader.Read())
                        {
                            if ((Reader.NodeType == XmlNodeType.Element)
                                && (Reader.Name == @"channel"))
                            {
                                ChannelAttribute = new Mx5XmlConfigChannelAttribute();
                                ChannelAttribute.NAME = Reader.GetAttribute("Name");

                                while (Reader.Read())
                                {
                                    if ((Reader.NodeType == XmlNodeType.Element))
                                    {
                                        if (string.Compare(Reader.Name, @"IDNbr") == 0)
                                        {
                                            ChannelAttribute.IDNBR = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"Shareable") == 0)
                                        {
                                            ChannelAttribute.SHAREABLE = Reader.ReadString();
                                        }
                                        if (string.Compare(Reader.Name, @"CanBeDedicated") == 0)
                                        {
                                            ChannelAttribute.DEDICATED = Reader.ReadString();
                                        }
                                    }
                                    else if ((Reader.NodeType == XmlNodeType.EndElement)
                                        && (Reader.Name == @"channel"))
                                    {
                                        ChannelAttributes.Add(ChannelAttribute);
                                        ChannelAttribute = null;
                                        break;
                                    }
                                }
                            }

                            if ((Reader.NodeType == XmlNodeType.EndElement)
                                && (Reader.Name == @"channelattributes"))
                            {
                                break;
                            }
                        }
                    }
                }
                Reader.Close();
            }
            catch (Exception ex)
            {
                Error = -1;
                if (Reader != null) Reader.Close();
            }
        }


        /// <summary>
        /// Flattens nested Version, HW_ID and PID elements into one record per PID, each carrying
        /// the enclosing Version ID and HW_ID ID. GetChannelDescriptions(uint, byte[], uint) later
        /// matches on all three.
        /// </summary>
        private void Load_OutputControlDescriptions()
        {
            OutputControlDescriptions = null;
            Mx5XmlConfigOutputControlDescription ChannelAttribute = null;
            XmlReader Reader = null;
            try
            {
                Reader = XmlReader.Create(Filename);
                while (Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.Element)
                        && (Reader.Name == @"outputcontroldescriptions"))
                    {
                        OutputControlDescriptions = new List<Mx5XmlConfigOutputControlDescription>();
                        
                        // Ver and Hw persist across iterations, so each PID record picks up the
                        // nearest enclosing values.
                        string Ver, Hw, Pid, Desc;

                        while (Reader.Read())
                        {
                            if ((Reader.NodeType == XmlNodeType.Element)
                                    && (Reader.Name == @"Version"))
                            {
                                Ver = Reader.GetAttribute("ID");

                                while (Reader.Read())
                                {
                                    if ((Reader.NodeType == XmlNodeType.Element)
                                        && (Reader.Name == @"HW_ID"))
                                    {
                                        Hw = Reader.GetAttribute("ID");

                                        while (Reader.Read())
                                        {
                                            if ((Reader.NodeType == XmlNodeType.Element)
                                                && (Reader.Name == @"PID"))
                                            {
                                                // The ID attribute is read before ReadString, which
                                                // moves the reader off the start tag.
                                                Pid = Reader.GetAttribute("ID");
                                                Desc = Reader.ReadString();

                                                // ReadString leaves the reader on </PID> when the
                                                // element holds text, and only then is the record
                                                // added.
                                                if ((Reader.NodeType == XmlNodeType.EndElement)
                                                    && (Reader.Name == @"PID"))
                                                {
                                                    ChannelAttribute = new Mx5XmlConfigOutputControlDescription(Ver, Hw, Pid, Desc);
                                                    OutputControlDescriptions.Add(ChannelAttribute);
                                                    ChannelAttribute = null;
                                                }
                                            }

                                            // Each end-element check closes one nesting level, so
                                            // the next sibling at that level starts a fresh scan.
                                            if ((Reader.NodeType == XmlNodeType.EndElement)
                                                    && (Reader.Name == @"HW_ID"))
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if ((Reader.NodeType == XmlNodeType.EndElement)
                                            && (Reader.Name == @"Version"))
                                    {
                                        break;
                                    }
                                }
                            }

                            if ((Reader.NodeType == XmlNodeType.EndElement)
                                && (Reader.Name == @"outputcontroldescriptions"))
                            {
                                break;
                            }
                        }

                        break;
                    }
                }
                Reader.Close();
            }
            catch (Exception ex)
            {
                Error = -1;
                if (Reader != null) Reader.Close();
            }
        }
        #endregion PRIVATEs
    }
}
