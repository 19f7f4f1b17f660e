/*
 * Models the device's interface table as a list of two-byte entries, each a port number and an
 * attribute byte, and converts it to and from the raw value of profile setting 0x4300.
 * Mx5SettingIf splits the base bytes into Mx5If pairs on construction. Callers toggle entries
 * through ENABLE, whose setter only acts on supported, writable entries. GetProfile joins the
 * pairs back together with Mx5If.GetBytes. Update decides whether an incoming setting changes the
 * table by looking up each incoming port in the current list and comparing attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5If
    {
        public const byte DATA3    = 0x00;
        public const byte POSH     = 0x01;
        public const byte KB       = 0x02;
        public const byte HID      = 0x03;
        public const byte VRS1     = 0x04;
        public const byte VRS2     = 0x05;
        public const byte HID11    = 0x06;
        public const byte HID21    = 0x07;
        public const byte SCCCID   = 0x08;
        public const byte RFCCID   = 0x09;
        public const byte R4       = 0x0A;
        public const byte SIO1     = 0x0B;
        public const byte SIO2     = 0x0C;
        public const byte SIO3     = 0x0D;
        public const byte SIO4     = 0x0E;
        public const byte VRS3     = 0x0F;
        public const byte SAMCCID  = 0x10;
        public const byte RAMCCID  = 0x11;
        public const byte UNSIGNED = 0x12;
        public const byte HID12    = 0x13;
        public const byte HID22    = 0x14;
        public const byte HID32    = 0x15;
        public const byte HID42    = 0x16;
        public const byte HID13    = 0x17;
        public const byte HID23    = 0x18;
        public const byte HID33    = 0x19;
        public const byte HID43    = 0x1A;
        public const byte HID14    = 0x1B;

        private byte port;
        private byte attr;
        private string name = null;

        /// <summary>
        /// An empty nameOverride, the default, falls back to PortToName; any other string, null
        /// included, is stored as given.
        /// </summary>
        public Mx5If(byte port, byte attr , string nameOverride = "")
        {
            this.port = port;
            this.attr = attr;

            if (nameOverride != "")
            {
                name = nameOverride;
            }
            else
            {
                name = PortToName(this.port);
            }
        }

        /// <summary>
        /// Reads the pair at offset and offset+1, so the caller must keep offset+1 inside the
        /// array.
        /// </summary>
        public Mx5If(byte[] ifs,int offset)
        {
            this.port = ifs[offset];
            this.attr = ifs[offset+1];
            name = PortToName(port);
        }

        public byte PORT
        {
            get { return port; }
        }

        public byte ATTR
        {
            get { return attr; }
        }

        public bool SUPPORT
        {
            // Attribute bits: 0x80 marks the interface as supported, 0x02 as writable, 0x01 as
            // enabled.
            get { return (attr & 0x80) != 0; }
        }

        public bool READONLY
        {
            // READONLY is the inverse of the writable bit, so it is true whenever 0x02 is clear.
            get { return (attr & 0x02) == 0x00; }
        }

        public bool ENABLE
        {
            get { return (attr & 0x01) != 0x00; }
            set 
            { 
                // Writes are silently dropped unless the entry is both supported and writable.
                // Example: attr 0x83 set to false gives 0x82, while attr 0x81 is read-only and
                // stays 0x81.
                if(SUPPORT && !READONLY)
                {
                    if (value)
                    {
                        attr = (byte)(attr | 0x01);
                    }
                    else
                    {
                        attr = (byte)(attr & 0xFE);
                    }

                 }
            }
           
        }

        public byte[] BYTES
        {
            // Returns a fresh array on each call, so changing it does not touch the entry.
            get { return new byte[2] { port, attr }; }
        }

        public static void Enable(Mx5If @If)
        {
            @If.ENABLE = true;
        }

        public static void Disable(Mx5If @If)
        {
           @If.ENABLE = false;
        }

        public string NAME
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public static string PortToName(byte Port)
        {
            // The text does not always follow the constant names: HID11 gives "HIDA" and HID12
            // gives "HID1". DATA3 (0x00) has no case and, like any value above 0x1B, falls to
            // "UNKNOWN".
            switch (Port)
            {


                case POSH:
                    return "POSH";

                case KB:
                    return "KB";

                case HID:
                    return "HID";

                case VRS1:
                    return "VRS1";

                case VRS2:
                    return "VRS2";

                case HID11:
                    return "HIDA";

                case HID21:
                    return "HID2A";

                case SCCCID:
                    return "SCCCID";

                case RFCCID:
                    return "RFCCID";

                case R4:
                    return "R4";

                case SIO1:
                    return "SIO1";

                case SIO2:
                    return "SIO2";

                case SIO3:
                    return "SIO3";

                case SIO4:
                    return "SIO4";

                case VRS3:
                    return "VRS3";

                case SAMCCID:
                    return "SAMCCID";

                case RAMCCID:
                    return "RAMCCID";

                case UNSIGNED:
                    return "UNSIGNED";

                case HID12:
                    return "HID1";

                case HID22:
                    return "HID2";

                case HID32:
                    return "HID3";

                case HID42:
                    return "HID4";

                case HID13:
                    return "HIDC";
                case HID23:
                    return "HID2C";

                case HID33:
                    return "HID3C";

                case HID43:
                    return "HID4C";

                case HID14:
                    return "HIDD";  

                default :
                return "UNKNOWN";

            }
        }

        public static byte[] GetBytes(List<Mx5If> ifs)
        {
            // Stays null for a null or empty list, which GetProfile takes as nothing to send.
            // Entries are appended in list order, so (0x01,0x83) then (0x03,0x80) give 01 83 03
            // 80.
            byte[] Bytes = null;

            if (ifs != null)
            {
                foreach (Mx5If item in ifs)
                {
                    if (Bytes == null)
                    {
                        Bytes = item.BYTES;
                    }
                    else
                    {
                        // Each entry reallocates the whole buffer: the previous bytes are copied
                        // first and the new pair goes at the end.
                        byte[] newBytes = new byte[Bytes.Length + item.BYTES.Length];
                        Array.Copy(Bytes,newBytes,Bytes.Length);
                        Array.Copy(item.BYTES,0,newBytes,Bytes.Length,item.BYTES.Length);
                        Bytes = newBytes;
                    }
                }
            }
            return Bytes;
        }
    }

    [Serializable]
    public class Mx5SettingIf : Mx5Setting
    {
        public const ushort SETTING_ID = 0x4300;
        public const ushort SETTING_NO = 0;
        public const ushort SSID = SETTING_ID, SINDEX = SETTING_NO;
        /// <summary>
        /// Null when the profile had fewer than two bytes; otherwise holds one entry per byte pair.
        /// </summary>
        List<Mx5If> Ifs;
        public Mx5SettingIf(Mx5BL3Profile Profile) 
            :base(Profile)
        {
            Ifs = null;
            if (BYTES != null)
            {
                // Integer division drops a trailing odd byte, so 5 bytes give 2 entries.
                for (int N = 0; N < (BYTES.Length / 2); N++)
                {
                    Mx5If @If = new Mx5If(BYTES, N * 2);
                    if (Ifs == null)
                    {
                        Ifs = new List<Mx5If>();
                    }
                    Ifs.Add(@If);
                }
            }
            this.NAME = "IF";
        }

        public List<Mx5If> IFS
        {
            get
            {
                return Ifs;
            }
            set
            {
                Ifs = value;
            }
        }

		public override Mx5BL3Profile GetProfile()
		{
            Mx5BL3Profile tmp = null; 
            // This local shadows the inherited BYTES. The profile is therefore rebuilt from the
            // current entries, including ENABLE changes, rather than from the bytes read at
            // construction.
            byte[] BYTES = Mx5If.GetBytes(Ifs);

            // A null or empty list produces no profile, and null is returned.
            if (BYTES != null)
            {
                tmp = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            }
            return tmp;

		}

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingIf newSetting = (Mx5SettingIf)NewSetting;

            // With no current entries, the incoming list is adopted as is and reported as a
            // change, even when it is null or empty too.
            if ((Ifs == null) || (Ifs.Count == 0))
            {
                Ifs = newSetting.IFS;
                return NewSetting;
            }

            // A null incoming list is treated as empty, which reports no change. Only incoming
            // ports are checked: a port the current list lacks, or one whose attribute differs,
            // replaces the whole list.
            foreach (Mx5If @If in newSetting.IFS ?? new List<Mx5If>())
            {
                Mx5If OldIf = GetIf(@If.PORT);

                if (OldIf == null)
                {
                    Ifs = newSetting.IFS;
                    return NewSetting;

                }
                else
                {
                    if (OldIf.ATTR != @If.ATTR)
                    {
                        Ifs = newSetting.IFS;
                        return NewSetting;
                    }
                }
            }
            // Every incoming port was found with the same attribute, so null signals no change,
            // even if the current list has extra ports.
            return null;
        }

        /// <summary>
        /// Linear search that returns the first entry with that port, or null. Ifs must not be
        /// null; Update checks this before calling.
        /// </summary>
        public Mx5If GetIf(byte If)
        {
            foreach (Mx5If @If1 in Ifs)
            {
                if (@If1.PORT == If)
                {
                    return @If1;
                }
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
