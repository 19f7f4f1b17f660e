/*
 * Describes host interfaces as two-byte port/attribute records and uses them to pair reader
 * functions with channels. Mx5If decodes the attribute bits, guards changes to the enabled state
 * and packs lists of entries back into bytes. Mx5FicChannel wraps each interface entry as a
 * channel. Mx5FicManager holds the function, interface and connection settings. Its Update
 * rebuilds readers from the function setting and channels from the interface setting, then walks
 * each connection to pair the reader with the connection's function code and the channel with its
 * port. Mx5VidPid gives a combined USB vendor/product ID a display name.
 */
using DraveDor;
using DraveDor.Mx5Profile;
using System;
using System.Collections.Generic;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5If
    {
        public const byte POSH = 0x01;
        public const byte KB = 0x02;
        public const byte HID = 0x03;
        public const byte VRS1 = 0x04;
        public const byte VRS2 = 0x05;
        public const byte HID11 = 0x06;
		public const byte HID21 = 0x07;
		public const byte SCCCID = 0x08;
        public const byte RFCCID = 0x09;
        public const byte R4 = 0x0A;
        public const byte SIO1 = 0x0B;
        public const byte SIO2 = 0x0C;
        public const byte SIO3 = 0x0D;
        public const byte SIO4 = 0x0E;
        public const byte VRS3 = 0x0F;
        public const byte SAMCCID = 0x10;
        public const byte RAMCCID = 0x11;
        public const byte UNSIGNED = 0x12;
        public const byte HID12 = 0x13;
        public const byte HID22 = 0x14;
        public const byte HID32 = 0x15;
        public const byte HID42 = 0x16;
        public const byte HID13 = 0x17;
        public const byte HID23 = 0x18;
        public const byte HID33 = 0x19;
        public const byte HID43 = 0x1A;
        public const byte HID14 = 0x1B;

        private byte port = 0x00;
        private byte attr = 0x00;
        private string name;

        public Mx5If(byte port, byte attr)
        {
            this.port = port;
            this.attr = attr;
            // The name is derived once from the port here; later changes happen only through the
            // NAME setter.
            this.name = GetName();
        }

        /// <summary>
        /// Reads one packed entry, so offset and offset + 1 must both lie inside ifs; entry n of a
        /// packed list starts at offset 2n.
        /// </summary>
        public Mx5If(byte[] ifs, int offset)
        {
            this.port =  ifs[offset];
            this.attr =  ifs[offset + 1];
            this.name = GetName();
        }

        public byte PORT { get { return this.port; } }
        public byte ATTR { get { return this.attr; } }

        /// <summary>
        /// Bit 0x80 set means the interface is supported.
        /// </summary>
        public bool SUPPORT { get { return (this.attr & 0x80) != 0 ? true : false; } }
        /// <summary>
        /// Read-only is the cleared state of bit 0x02: attr 0x81 is read-only, while 0x83 is
        /// writable.
        /// </summary>
        public bool READONLY { get { return (this.attr & 0x02) == 0 ? true : false; } }
        /// <summary>
        /// The setter changes only bit 0x01 and does nothing unless the entry is supported and
        /// writable. For example, 0x83 set to false becomes 0x82, while 0x81 stays 0x81 whatever is
        /// written.
        /// </summary>
        public bool ENABLE { get { return (this.attr & 0x01) != 0 ?  true: false; } set { if (this.SUPPORT && !this.READONLY) { if (value == true) this.attr |= 0x01; else this.attr &= 0xFE; } } }

        /// <summary>
        /// Both helpers go through ENABLE, so they are subject to the same support and read-only
        /// guard.
        /// </summary>
        public static void Enable(Mx5If If) { If.ENABLE = true;  }
        public static void Disable(Mx5If If) { If.ENABLE = false; }
        /// <summary>
        /// Returns a new two-byte array on each call, port first and then attribute, which is the
        /// layout the array constructor reads.
        /// </summary>
        public byte[] BYTES { get { byte[] Bytes = new byte[2]; Bytes[0] = this.port; Bytes[1] = this.attr; return Bytes; } }
        
        public string NAME { get { return this.name; } set { this.name = value; } }
        /// <summary>
        /// Several names differ from the constant names: HID11 shows as HIDA, HID12 as HID1 and
        /// HID13 as HIDC. Any port outside the table gives UNKNOWN.
        /// </summary>
        private string GetName()
        {
            switch (this.port)
            {
                case POSH: return "POSH";
                case KB: return "KB";
                case HID: return "HID";
                case VRS1: return "VRS1";
                case VRS2: return "VRS2";
                case HID11: return "HIDA";
				case HID21: return "HID2A";
                case SCCCID: return "SCCCID"; 
                case RFCCID: return "RFCCID";
                case R4: return "R4";
                case SIO1: return "SIO1";
                case SIO2: return "SIO2";
                case SIO3: return "SIO3";
                case SIO4: return "SIO4";
                case VRS3: return "VRS3"; 
                case SAMCCID:return "SAMCCID";
                case RAMCCID:return "RAMCCID";
                case UNSIGNED:return "UNSIGNED";
                case HID12: return  "HID1";
				case HID22: return  "HID2";
                case HID32: return  "HID3";
                case HID42: return  "HID4";
                case HID13: return  "HIDC";
                case HID23: return  "HID2C";
                case HID33: return  "HID3C";
                case HID43: return  "HID4C";
                case HID14: return  "HIDD";
                default: return "UNKNOWN";
            }
        }
        /// <summary>
        /// Concatenates each entry's BYTES in list order. For example, ports 0x02 and 0x03 with
        /// attributes 0x83 and 0x81 give 02 83 03 81. A null or empty list yields null, not an
        /// empty array.
        /// </summary>
        public static byte[] GetBytes(List<Mx5If> ifs)
        {
            byte[] bytes = null;
            if (ifs != null)
            {
                foreach (Mx5If If in ifs)
                {
                    if (bytes == null) bytes = If.BYTES;
                    else
                    {
                        // Each added entry reallocates the array and copies everything gathered so
                        // far.
                        byte[] Bytes = new byte[bytes.Length + If.BYTES.Length];
                        Array.Copy(bytes, Bytes, bytes.Length);
                        Array.Copy(If.BYTES, 0, Bytes, bytes.Length, If.BYTES.Length);
                        bytes = Bytes;
                    }
                }
            }
            return bytes;
        }
    }
}

namespace Mx5Manager.Mx5FIC
{
    /// <summary>
    /// A channel copies the port and attribute of an interface entry, and the base constructor
    /// derives the interface name again from the port.
    /// </summary>
    public class Mx5FicChannel : Mx5Settings.Mx5If
    {
        private bool Available = false;
        /// <summary>
        /// This field hides the base name. It holds the port number in decimal, so port 0x0A gives
        /// "10", whereas ToString returns the base interface name such as "R4".
        /// </summary>
        private string Name;
        private int SharedCount = 0;
        
        public Mx5FicChannel(Mx5Settings.Mx5If If) : base(If.PORT, If.ATTR)
        {
            this.Name = PORT.ToString();
            this.Available = true;
        }

        public bool AVAILABLE { get { return this.Available; } set { this.Available = value; } }

        public bool Update(Mx5FicReader Reader)
        {
            return false;
        }

        public string NAME { get { return this.Name; } set { this.Name = value; } }

        public override string ToString()
        {
            return base.NAME;
        }
    }

    public class Mx5FicChannels
    {
        /// <summary>
        /// Stays null rather than empty when there is no interface setting or it has no entries, so
        /// CHANNELS can be null.
        /// </summary>
        List<Mx5FicChannel> Channels = null;
        public Mx5FicChannels()
        {
            this.Channels = null;
        }
        public Mx5FicChannels(Mx5Settings.Mx5SettingIf If)
        {
            if(If == null)
            {
                this.Channels = null;
                return;
            }
            foreach (Mx5Settings.Mx5If channel in If.IFS)
            {
                Mx5FicChannel Channel = new Mx5FicChannel(channel);
                if (this.Channels == null) this.Channels = new List<Mx5FicChannel>();
                this.Channels.Add(Channel);
            }
        }
        public Mx5FicChannels(uint[] UsbVidPids)
        {
        }
        public List<Mx5FicChannel> CHANNELS { get { return this.Channels; } set { this.Channels = value; } }
        public List<Mx5FicChannel> GetChannels(uint UsbVidPid)
        {
            return null;
        }
    }

    public class Mx5VidPid
    {
        /// <summary>
        /// Vendor ID in the upper 16 bits and product ID in the lower 16 bits.
        /// </summary>
        private UInt32 VidPid;
        private string Name;
        
        public Mx5VidPid(UInt32 VidPid)
        {
            this.VidPid = VidPid;
            this.Name = GetName();
        }
        public Mx5VidPid(UInt32 VidPid, string Name)
        {
            this.VidPid = VidPid;
            this.Name = Name;
        }
        public UInt32 VIDPID { get { return this.VidPid; } }
        public string NAME { get { return this.Name; } set { this.Name = value; } }

        private string GetName()
        {
            switch (this.VidPid)
            {
                // Shift binds tighter than OR, so this case is 0x09909100. Values not in the table
                // fall back to eight hex digits, e.g. 0x12345678 gives "12345678".
                case (UInt32)0x0990 << 16 | (UInt32)0x9100: return "MX5VIDPID_9100";
                case (UInt32)0x0990 << 16 | (UInt32)0x9104: return "MX5VIDPID_9104";
                case (UInt32)0x0990 << 16 | (UInt32)0x9139: return "MX5VIDPID_9139";
                default: return this.VidPid.ToString("X8");
            }
        }
        public override string ToString()
        {
            return this.NAME;
        }
    }
    public class Mx5FicManager
    {
        private Mx5Settings.Mx5SettingFn Fn = null;
        private Mx5Settings.Mx5SettingIf If = null;
        private Mx5Settings.Mx5SettingCn Cn = null;
        /// <summary>
        /// Keeps the ID given at construction even after VIDPID is changed.
        /// </summary>
        private UInt32 VidPid0 = 0;
        private UInt32 VidPid = 0;
        private List<UInt32> VidPidList = null;
        private Mx5FicReaders Readers = null;
        private Mx5FicChannels Channels = null;

        public Mx5FicManager(Mx5Settings.Mx5SettingFn Fn, Mx5Settings.Mx5SettingIf If, Mx5Settings.Mx5SettingCn Cn, UInt32 VidPid, List<UInt32> VidPidList)
        {
            this.Fn = Fn;
            this.If = If;
            this.Cn = Cn;
            this.VidPid = VidPid;
            this.VidPid0 = this.VidPid;
            this.VidPidList = VidPidList;
            // Removes only the first occurrence of the current ID. Because the list reference is
            // stored rather than copied, this changes the caller's list.
            if (this.VidPidList != null) this.VidPidList.Remove(this.VidPid);
            this.Channels = null;
            this.Readers = null;
        }
        public Mx5Settings.Mx5SettingFn FN { get { return this.Fn; } set { this.Fn = value; } }
        public Mx5Settings.Mx5SettingIf IF { get { return this.If; } set { this.If = value; } }
        public Mx5Settings.Mx5SettingCn CN { get { return this.Cn; } set { this.Cn = value; } }
        public UInt32 VIDPID0 { get { return this.VidPid0; } }
        public UInt32 VIDPID { get { return this.VidPid; } set { this.VidPid = value; } }
        public List<UInt32> VIDSPIDS { get { return this.VidPidList; } set { this.VidPidList = value; } }
        public Mx5FicReaders READERS { get { return this.Readers; } }
        public Mx5FicChannels CHANNELS { get { return this.Channels; } }
        /// <summary>
        /// Discards earlier readers and channels and rebuilds them from the current FN and IF, so
        /// changes to those settings take effect here. Both must exist before the loop because the
        /// lookups search them. With no connection setting the result is true. Otherwise it returns
        /// false at the first connection that cannot be paired and leaves the later connections
        /// unvisited.
        /// </summary>
        public bool Update()
        {
            this.Channels = new Mx5FicChannels(this.If);
            this.Readers = new Mx5FicReaders(this.Fn);
            if (this.Cn != null)
            {
                foreach (Mx5Settings.Mx5Cn Cn in this.Cn.CNS)
                    if (this.Update(Cn) == false) return false;
            }
            return true;
        }
        /// <summary>
        /// A connection succeeds only when a reader with its function code and a channel with its
        /// port both exist and both sides accept the pairing. The reader side is updated before the
        /// channel side.
        /// </summary>
        private bool Update(Mx5Settings.Mx5Cn Cn)
        {
            Mx5FicReader Reader = this.GetReader(Cn);
            if (Reader == null) return false;
            Mx5FicChannel Channel = this.GetChannel(Cn);
            if (Channel == null) return false;
            if (Reader.Update(Channel) == false) return false;
            if (Channel.Update(Reader) == false) return false;
            return true;
        }
        /// <summary>
        /// Returns the first reader whose function code equals the connection's FUNC, or null if
        /// there is none.
        /// </summary>
        private Mx5FicReader GetReader(Mx5Settings.Mx5Cn Cn)
        {
            if (this.Readers != null)
            {
                foreach (Mx5FicReader Reader in this.Readers.READERS)
                {
                    if (Reader.FN == Cn.FUNC) return Reader;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first channel whose port equals the connection's PORT, or null if there is
        /// none.
        /// </summary>
        private Mx5FicChannel GetChannel(Mx5Settings.Mx5Cn Cn)
        {
            if (this.Channels != null && this.Channels.CHANNELS != null)
            {
                foreach (Mx5FicChannel Channel in this.Channels.CHANNELS)
                {
                    if (Channel.PORT == Cn.PORT) return Channel;
                }
            }
            return null;
        }
    }
}
