/*
 * Holds device configuration values read from XML as plain objects whose fields are mostly strings
 * and are filled through public setters or constructors. Series, hardware, product-ID definitions
 * with their interface channels, device groups, channel control, channel attributes and
 * output-control descriptions are independent holders with no shared state. Only three types do
 * more than store values: hardware entries compare by hardware ID, groups compare their
 * dash-separated IDs as unordered sets, and channel control parses its comma-separated channel
 * list to test membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
    public class Mx5XmlConfigSeries
    {
        private string id;
        private string hwdesc;
        private string oem;
        private string master;
        private string mcu;
        private string pincount;
        private string pidlist;
        private string image;
        private string preview_image;
        private string fwversion;
        
        //Information read from series level of configuration
        public Mx5XmlConfigSeries()
        {
            // Every field starts as an empty string, so the getters return empty rather than null
            // until the reader sets a value.
            this.id = this.hwdesc = this.oem = this.master = this.mcu = this.pincount = this.pidlist = this.image = this.preview_image = this.fwversion = string.Empty;
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        public string HWDESC
        {
            get { return hwdesc; }
            set { hwdesc = value; }
        }
        public string OEM
        {
            get { return oem; }
            set { oem = value; }
        }
        public string MASTER
        {
            get { return master; }
            set { master = value; }
        }
        public string MCU
        {
            get { return mcu; }
            set { mcu = value; }
        }
        public string PINCOUNT
        {
            get { return pincount; }
            set { pincount = value; }
        }
        public string PIDLIST
        {
            get { return pidlist; }
            set { pidlist = value; }
        }
        public string IMAGE
        {
            get { return image; }
            set { image = value; }
        }
        public string PREVIEW_IMAGE
        {
            get { return preview_image; }
            set { preview_image = value; }
        }
        public string FWVERSION
        {
            get { return fwversion; }
            set { fwversion = value; }
        }
    }

    //Hardware definition
    public class Mx5XmlConfigHardware
    {
        private string category_no;     
        private string hardware_id;
        private string usb_id;
        private string category_desc;
        private string hardware_desc;
        private string channel_desc;

        /// <summary>
        /// HARDWARE_DESC and CHANNEL_DESC are not initialised here, so NAME and CHANNELS return
        /// null until their setters run.
        /// </summary>
        public Mx5XmlConfigHardware()
        {
            this.category_no = this.hardware_id = this.usb_id = this.category_desc = string.Empty;
        }
        /// <summary>
        /// Sets only the hardware ID and blanks the category and USB fields, which is enough for an
        /// object that Equal compares with a loaded entry. HARDWARE_DESC and CHANNEL_DESC stay null
        /// here as well.
        /// </summary>
        public Mx5XmlConfigHardware(string hardware_id)
        {
            this.category_no = string.Empty;
            this.hardware_id = hardware_id;
            this.usb_id = string.Empty;
            this.category_desc = string.Empty;
        }

        public string CATEGORY_NO
        {
            get { return category_no; }
            set { category_no = value; }
        }

        public string CATEGORY_DESC
        {
            get { return category_desc; }
            set { category_desc = value; }
        }

        public string HARDWARE_ID
        {
            get { return hardware_id; }
            set { hardware_id = value;}
        }

        public string USB_ID
        {
            get { return usb_id; }
            set { usb_id = value; }
        }

        public string HARDWARE_DESC
        {
            get { return hardware_desc; }
            set { hardware_desc = value; }
        }        
        
        public string CHANNEL_DESC
        {
            get { return channel_desc; }
            set { channel_desc = value; }
        }

        /// <summary>
        /// Two entries match when their HARDWARE_ID strings compare equal with string.Compare,
        /// which is case-sensitive and culture-aware; no other field is checked. Two null IDs also
        /// count as equal. A null argument throws NullReferenceException when its HARDWARE_ID is
        /// read.
        /// </summary>
        public bool Equal(Mx5XmlConfigHardware Hardware)
        {
            return (string.Compare(this.HARDWARE_ID, Hardware.HARDWARE_ID) == 0);
        }

        /// <summary>
        /// Delegates to the instance method, so Hardware1 must not be null.
        /// </summary>
        public static bool Equal(Mx5XmlConfigHardware Hardware1, Mx5XmlConfigHardware Hardware2)
        {
            return Hardware1.Equal(Hardware2);
        }

        /// <summary>
        /// Read-only alias for HARDWARE_DESC, with the same null-until-set behaviour.
        /// </summary>
        public string NAME
        {
            get { return HARDWARE_DESC; }
        }

        /// <summary>
        /// Read-only alias for CHANNEL_DESC.
        /// </summary>
        public string CHANNELS
        {
            get { return CHANNEL_DESC; }
        }
    }

    /// <summary>
    /// Pairs a version string with a channel description. Both values are fixed by the constructor
    /// because there are no setters.
    /// </summary>
    public class Mx5XmlConfigPidDefChannelDesc
    {
        private string ver;
        private string desc;

        public Mx5XmlConfigPidDefChannelDesc(string ver, string desc)
        {
            this.ver = ver;
            this.desc = desc;
        }
        public string VER
        {
            get { return ver; }
        }
        public string DESC
        {
            get { return desc; }
        }
    }

    public class Mx5XmlConfigPidDefChannel
    {
        /// <summary>
        /// Values expected in TYPE. The TYPE setter does not check them, so any string can be
        /// stored.
        /// </summary>
        public const string CHANNEL_TYPE_HID = "HID";
        public const string CHANNEL_TYPE_VRS = "VRS";
        public const string CHANNEL_TYPE_CCID = "CCID";        

        private string Name;
        private string Nbr;
        private string Type;

        public Mx5XmlConfigPidDefChannel()
        {
            Name = Nbr = Type = string.Empty;
        }

        public string INTERFACE
        {
            get { return this.Name; }
            set { this.Name = value; }            
        }

        public string NUMBER
        {
            get { return this.Nbr; }
            set { this.Nbr = value; }
        }

        public string TYPE
        {
            get { return this.Type; }
            set { this.Type = value; }
        }
    }

    public class Mx5XmlConfigPidDef
    {
        private string Pid;
        private List<Mx5XmlConfigPidDefChannel> Channels;
        private List<Mx5XmlConfigPidDefChannelDesc> ChannelDescs;
        private string Name;
        private string OldVersion;
        private string OldHwid;
        private string MatchingPids;

        /// <summary>
        /// CHANNELS and CHANNELDESCS start as null, not as empty lists. Code that reads them must
        /// check for null before it iterates or adds.
        /// </summary>
        public Mx5XmlConfigPidDef()
        {
            this.Pid = this.Name = string.Empty;
            this.Channels = null;
            this.ChannelDescs = null;
            this.OldVersion = string.Empty;
            this.OldHwid = string.Empty;
            this.MatchingPids = string.Empty;
        }
        public string PID
        {
            get { return this.Pid; }
            set { this.Pid = value; }
        }
        public string NAME
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
        public List<Mx5XmlConfigPidDefChannel> CHANNELS
        {
            get { return this.Channels; }
            set { this.Channels = value; }
        }
        public List<Mx5XmlConfigPidDefChannelDesc> CHANNELDESCS
        {
            get { return this.ChannelDescs; }
            set { this.ChannelDescs = value; }
        }
        public string OLD_VERSION
        {
            get { return this.OldVersion; }
            set { this.OldVersion = value; }
        }
        public string OLD_HWID
        {
            get { return this.OldHwid; }
            set { this.OldHwid = value; }
        }
        public string MATCHING_PIDS
        {
            get { return this.MatchingPids; }
            set { this.MatchingPids = value; }
        }
    }

    public class Mx5XmlConfigGroup
    {
        private string group;
        private string name;
        private string image;
        private string preview_image;

        public Mx5XmlConfigGroup()
        {
            this.group = this.name = this.image = this.preview_image = string.Empty;
        }
        public Mx5XmlConfigGroup(string group)
        {
            this.group = group;
            this.name = this.image = this.preview_image = string.Empty;
        }

        public string GROUP
        {
            get { return group; }
            set { group = value; }
        }
        
        public string NAME
        {
            get { return name; }
            set { name = value; }
        }
        
        public string IMAGE
        {
            get { return image; }
            set { image = value; }
        }

        public string PREVIEW_IMAGE
        {
            get { return preview_image; }
            set { preview_image = value; }
        }

        /// <summary>
        /// Treats each GROUP as a set of IDs separated by '-'. Both sides must split into the same
        /// number of pieces, and every piece must appear in the other side. This makes order
        /// irrelevant: "1-2-3" equals "3-1-2". A null GROUP on either side throws when it is split.
        /// </summary>
        public bool Equal(Mx5XmlConfigGroup Group)   
        {
            string[] PidChars1, PidChars2;

            PidChars1 = this.group.Split('-'); 
            PidChars2 = Group.GROUP.Split('-');

            if (PidChars1 == null)
            {
                if (PidChars2 == null)
                    return true;
                else
                    return false;
            }
            else
            {
                if (PidChars2 == null)
                {
                    if (PidChars1 == null)
                        return true;
                    else
                        return false;
                }
            }

            // The length check is the only count-based test. The two membership loops below ignore
            // how often a piece repeats, so "1-1-2" equals "1-2-2": both have three pieces, and
            // each piece is found in the other.
            if (PidChars1.Length != PidChars2.Length)
            { 

                return false;

            }
            
            // Checks that every piece of this group appears in the other group, using
            // case-sensitive string.Compare. It returns false at the first piece that is missing.
            foreach (string PidChar in PidChars1)
            {
                bool found = false;
                foreach (string Pid2 in PidChars2)
                {
                    if (string.Compare(PidChar, Pid2) == 0)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }

            // The reverse check is needed as well, since the first loop alone would accept "1-1-2"
            // against "1-2-3". Here the piece "3" is not found, so the result is false.
            foreach (string Pid2 in PidChars2)
            {
                bool found = false;
                foreach (string PidChar in PidChars1)
                {
                    if (string.Compare(Pid2, PidChar) == 0)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Delegates to the instance method, so Group1 must not be null.
        /// </summary>
        public static bool Equal(Mx5XmlConfigGroup Group1, Mx5XmlConfigGroup Group2)   
        {
            return Group1.Equal(Group2);
        }
    }

    /// <summary>
    /// Describes how a named device uses channels. CHANNELS holds a comma-separated list of channel
    /// numbers that InList reads. INDEPENDANT and DEDICATED are stored as raw strings and are not
    /// parsed here.
    /// </summary>
    public class Mx5XmlConfigDeviceChannelControl
    {
        private string DeviceName;
        private string IdNbr;
        private string Channels;
        private string Independant;
        private string RequireDedicatedChannel;

        public Mx5XmlConfigDeviceChannelControl()
        {
            DeviceName = IdNbr = Channels = Independant = RequireDedicatedChannel = string.Empty;
        }

        public string NAME
        {
            get { return DeviceName; }
            set { DeviceName = value; }
        }

        public string IDNBR
        {
            get { return IdNbr; }
            set { IdNbr = value; }
        }

        public string CHANNELS
        {
            get { return Channels; }
            set { Channels = value; }
        }

        public string INDEPENDANT
        {
            get { return Independant; }
            set { Independant = value; }
        }

        public string DEDICATED
        {
            get { return RequireDedicatedChannel; }
            set { RequireDedicatedChannel = value; }
        }

        /// <summary>
        /// Returns false for a null or empty list without parsing anything. Otherwise it checks
        /// each comma-separated item in order and returns true at the first match.
        /// </summary>
        public bool InList(byte ch)
        {
            if (string.IsNullOrEmpty(Channels))
                return false;

            // Items are parsed with Convert.ToByte, so each must be an integer from 0 to 255;
            // surrounding spaces are allowed. A non-numeric or empty item, as in "1,,2", throws
            // FormatException, and a value such as 300 throws OverflowException. Items after a
            // match are never parsed. For example, "1,3,x" with ch = 3 returns true, but with ch =
            // 4 it throws when it reaches "x".
            string[] ChItems = Channels.Split(','); 

            foreach (string ChItem in ChItems)
            {
                if (Convert.ToByte(ChItem) == ch)
                   return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Stores a channel's name, ID number and its shareable and dedicated flags as raw strings.
    /// Nothing here parses or validates them.
    /// </summary>
    public class Mx5XmlConfigChannelAttribute
    {
        private string Name;
        private string IdNbr;
        private string Shareable;
        private string CanBeDedicated;

        public Mx5XmlConfigChannelAttribute()
        {
            Name = IdNbr = Shareable = CanBeDedicated = string.Empty;
        }

        public string NAME
        {
            get { return Name; }
            set { Name = value; }
        }

        public string IDNBR
        {
            get { return IdNbr; }
            set { IdNbr = value; }
        }

        public string SHAREABLE
        {
            get { return Shareable; }
            set { Shareable = value; }
        }

        public string DEDICATED
        {
            get { return CanBeDedicated; }
            set { CanBeDedicated = value; }
        }
    }

    /// <summary>
    /// Links a version, a hardware ID and a product ID to a description. All four values are set
    /// once by the constructor and exposed through read-only properties.
    /// </summary>
    public class Mx5XmlConfigOutputControlDescription
    {
        private string ver;
        private string hwid;
        private string pid;
        private string desc;

        public Mx5XmlConfigOutputControlDescription(string ver, string hwid, string pid, string desc)
        {
            this.ver = ver;
            this.hwid = hwid;
            this.pid = pid;
            this.desc = desc;
        }

        public string VER
        {
            get { return ver; }
        }

        public string HWID
        {
            get { return hwid; }
        }

        public string PID 
        { 
            get { return pid; }
        }

        public string DESC 
        { 
            get { return desc; }
        }
    }
}
