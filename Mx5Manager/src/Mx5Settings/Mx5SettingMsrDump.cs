/*
 * Edits profile setting 0x5201, whose first two bytes are a control byte and a track-flags byte.
 * Both are cached in fields at construction, and the properties change only those fields. Refresh
 * writes them back into BYTES, so Refresh must run before GetProfile for edits to reach the
 * profile. Update compares just those two bytes; when they differ, it takes a copy of the incoming
 * array and reloads the cached fields.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
	[Serializable]
	public class Mx5SettingMsrDump : Mx5Setting
	{
        public const int FORMAT_RAW    = 0;
        public const int FORMAT_MAGTEK = 1;

        public const ushort SETTING_ID = 0x5201;
        public const ushort SETTING_NO = 0;
        public const ushort SSID = SETTING_ID, SINDEX = SETTING_NO;

        /// <summary>
        /// ctrl holds FORMAT in bits 7-6 and THEME in bits 5-4, and keeps its low four bits as
        /// read. In flags, 0x01/0x02/0x04 are ISO and 0x10/0x20/0x40 are AAMVA for tracks 1 to 3.
        /// </summary>
        byte ctrl;
        byte flags;

        public Mx5SettingMsrDump(Mx5BL3Profile Profile)
            :base(Profile)
        {
            // Requires at least two bytes.
            ctrl   = BYTES[0];
            flags  = BYTES[1];
            this.NAME = "MSR Dumping";
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingMsrDump newSetting = (Mx5SettingMsrDump)NewSetting;

            // Bytes beyond index 1 are not compared, so a difference only there reports no change.
            if (newSetting.BYTES[0] != BYTES[0] || newSetting.BYTES[1] != BYTES[1])
            {
                // Cloning keeps a later Refresh on this object from writing into the other
                // setting's array.
                this.BYTES = (byte[])newSetting.BYTES.Clone();
                ctrl  = BYTES[0];
                flags = BYTES[1];
                return newSetting;
            }
            else
            {
                return null;
            }
        }

        public override void Refresh()
        {
            // Copies the cached fields back so that GetProfile sends the edited values.
            BYTES[0] = ctrl;
            BYTES[1] = flags; 
        }

        public bool ANYVALID
        {
            // True only for THEME 0. Setting false stores 3, so THEME values 1 and 2 also read as
            // false.
            get { return (this.THEME == 0); }
            set
            {
                if (value) { this.THEME = 0;}
                else { this.THEME = 3; }
            }
        }

        public int FORMAT
        {
            get
            {
                // Example: ctrl 0x5A has top bits 01, so FORMAT is 1 (FORMAT_MAGTEK).
                return ((ctrl & 0xC0) >> 6);
            }
            set 
            {
                int tmp = value;

                // Only 0 to 3 fit; higher bits are lost in the byte cast, so 5 is stored as 1.
                ctrl = (byte)((tmp << 6) | (this.ctrl & 0x3F));
            }
        }

        public int THEME
        {
            get
            {
                return ((ctrl & 0x30) >> 4);
            }
            set
            {
                int tmp = value;
                // Only 0 to 3 fit. Larger values reach bit 6 and change FORMAT; for example, 5
                // sets 0x50.
                ctrl = (byte)((tmp << 4) | (this.ctrl & 0xCF));
            }
        }


        /// <summary>
        /// Each track-flag setter ORs its bit in or ANDs with its complement, leaving the other
        /// bits of flags untouched.
        /// </summary>
        public bool T1ISO
        {
            get
            {
                return ((flags & 0x01) != 0);
            }
            set
            {
                if (value)
                {
                    flags = (byte)(flags | 0x01);
                }
                else
                {
                    flags = (byte)(flags & 0xFE);
                }
            }
        }

        public bool T2ISO
        {
            get
            {
                return ((flags & 0x02) != 0);
            }
            set
            {
                if (value)
                {
                    flags = (byte)(flags | 0x02);
                }
                else
                {
                    flags = (byte)(flags & 0xFD);
                }
            }
        }
        public bool T3ISO
        {
            get
            {
                return ((flags & 0x04) != 0);
            }
            set
            {
                if (value)
                {
                    flags = (byte)(flags | 0x04);
                }
                else
                {
                    flags = (byte)(flags & 0xFB);
                }
            }
        }
        public bool T1AAMVA
        {
            get
            {
                return ((flags & 0x10) != 0);
            }
            set
            {
                if (value)
                {
                    flags = (byte)(flags | 0x10);
                }
                else
                {
                    flags = (byte)(flags & 0xEF);
                }
            }
        }

        public bool T2AAMVA
        {
            get
            {
                return ((flags & 0x20) != 0);
            }
            set
            {
                if (value)
                {
                    flags = (byte)(flags | 0x20);
                }
                else
                {
                    flags = (byte)(flags & 0xDF);
                }
            }
        }
        public bool T3AAMVA
        {
            get
            {
                return ((flags & 0x40) != 0);
            }
            set
            {
                if (value)
                {
                    flags = (byte)(flags | 0x40);
                }
                else
                {
                    flags = (byte)(flags & 0xBF);
                }
            }
        }
    }
}
