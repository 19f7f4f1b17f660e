/*
 * Parses the RFID-LF dump record, ID 0x5301, into a flag byte and four character bytes for start
 * sentinel, end sentinel, CR and LF, so the record needs at least five bytes. The properties edit
 * only the private copies. Refresh writes them back into the first five bytes, and it must run
 * before GetProfile for edits to reach the profile entry.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingEmDump : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5301;
        public const ushort SETTING_NO = 0x0000;

        private byte flags = 0;
        private byte ss = 0;
        private byte es = 0;
        private byte cr = 0;
        private byte lf = 0;

        public Mx5SettingEmDump(Mx5BL3Profile Profile): base(Profile)
        {
            flags = BYTES[0];
            ss = BYTES[1];
            es = BYTES[2];
            cr = BYTES[3];
            lf = BYTES[4];

            NAME = "RFID-LF dump";
        }

        /// <summary>
        /// Flag bits: 6 start sentinel, 5 end sentinel, 4 CR, 3 LF, 2 hex output, 1 to 0 padding.
        /// For example, 0x45 enables the start sentinel and hex output with padding 1.
        /// </summary>
        public bool SS_ENABLED { get { return (flags & (1 << 6)) == 0 ? false : true; } set { if(value) flags |= 1 << 6; else flags &= 0xFF-(1 << 6); } }
        public bool ES_ENABLED { get { return (flags & (1 << 5)) == 0 ? false : true; } set { if (value) flags |= 1 << 5; else flags &= 0xFF - (1 << 5); } }
        public bool CR_ENABLED { get { return (flags & (1 << 4)) == 0 ? false : true; } set { if (value) flags |= 1 << 4; else flags &= 0xFF - (1 << 4); } }
        public bool LF_ENABLED { get { return (flags & (1 << 3)) == 0 ? false : true; } set { if (value) flags |= 1 << 3; else flags &= 0xFF - (1 << 3); } }
        public bool HEX { get { return (flags & (1 << 2)) == 0 ? false : true; } set { if (value) flags |= 1 << 2; else flags &= 0xFF - (1 << 2); } }
        /// <summary>
        /// The value is ORed in unmasked, so it must be 0 to 3 or it sets flag bits.
        /// </summary>
        public byte PADDING { get { return (byte)(flags & 0x03); } set { flags &= 0xFC; flags |= value; } }

        public char SS { get { return Convert.ToChar(ss); } set { ss = Convert.ToByte(value); } }
        public char ES { get { return Convert.ToChar(es); } set { es = Convert.ToByte(value); } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingEmDump NewEmDump = (Mx5SettingEmDump)NewSetting;
            // An empty incoming record is never treated as a change.
            if(NewEmDump.BYTES.Length>0 && !NewEmDump.BYTES.SequenceEqual(BYTES))
            {
                BYTES = NewEmDump.BYTES;
                flags = BYTES[0];
                ss = BYTES[1];
                es = BYTES[2];
                cr = BYTES[3];
                lf = BYTES[4];
                return NewEmDump;
            }
            return null;
        }

        public override void Refresh()
        {
            BYTES[0] = flags;
            BYTES[1] = ss;
            BYTES[2] = es;
            BYTES[3] = cr;
            BYTES[4] = lf;
        }
    }
}
