/*
 * Holds a five-byte RFID output configuration. The constructor copies the payload into private
 * fields, the properties edit those fields, and Refresh writes them back into BYTES. The first
 * byte holds on/off bits and a two-bit padding value, the next two are start and end characters,
 * and the last two are carried through unchanged. Edits touch only the fields, so Refresh must run
 * before GetProfile for them to reach the emitted profile. Update instead adopts another setting's
 * payload when it differs.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingRfidDump : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x5301;
        public const UInt16 SETTING_NO = 0x0000;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        private Byte flags;
        private Byte ss;
        private Byte es;
        private Byte cr;
        private Byte lf;

        public Mx5SettingRfidDump(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // The payload must hold at least five bytes; a shorter one makes these reads throw
            // IndexOutOfRangeException.
            flags = BYTES[0];
            ss = BYTES[1];
            es = BYTES[2];
            cr = BYTES[3];
            lf = BYTES[4];

            NAME = "RFID dump";
        }

        public Boolean SS_ENABLED
        {
            get
            {
                return ((flags & 0x40) != 0)? true : false;
            }

            set
            {
                // Each clear mask is the complement of its bit, so the other bits survive: flags
                // 0x7F with value false gives 0x7F & 0xBF = 0x3F.
                if (value == true)
                    flags |= 0x40;
                else
                    flags &= 0xBF;
            }
        }

        public Boolean ES_ENABLED
        {
            get
            {
                return ((flags & 0x20) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                    flags |= 0x20;
                else
                    flags &= 0xDF;
            }
        }

        public Boolean CR_ENABLED
        {
            get
            {
                return ((flags & 0x10) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                    flags |= 0x10;
                else
                    flags &= 0xEF;
            }
        }

        public Boolean LF_ENABLED
        {
            get
            {
                return ((flags & 0x08) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                    flags |= 0x08;
                else
                    flags &= 0xF7;
            }
        }

        public Boolean HEX
        {
            get
            {
                return ((flags & 0x04) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                    flags |= 0x04;
                else
                    flags &= 0xFB;
            }
        }

        public Byte PADDING
        {
            get
            {
                return (Byte)(flags & 0x03);
            }

            set
            {
                // Only the low two bits are cleared, so values 0 to 3 fit the field; for flags
                // 0x45 and value 2, 0x45 & 0xFC = 0x44, then the OR gives 0x46.
                flags &= 0xFC;
                flags |= value;
            }
        }

        public char SS
        {
            get
            {
                return Convert.ToChar(ss);
            }

            set
            {
                // Each delimiter is stored in one byte, so Convert.ToByte throws OverflowException
                // for characters above U+00FF.
                ss = Convert.ToByte(value);
            }
        }

        public char ES
        {
            get
            {
                return Convert.ToChar(es);
            }

            set
            {
                es = Convert.ToByte(value);
            }
        }

        public override Mx5BL3Profile GetProfile()
        {
            // Wraps the current BYTES, not the cached fields, in a single TLV with tag 0x24 under
            // this setting's ID.
            return new Mx5BL3Profile
            (
                new Mx5BL3ProfileID(SETTING_ID),
                new Mx5TLV(0x24, (Byte)BYTES.Length, BYTES)
            );
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingRfidDump rfid = (Mx5SettingRfidDump)NewSetting;
            // An empty incoming payload, or one equal to the current bytes, is ignored and null is
            // returned; otherwise the new array is adopted and the incoming setting is returned as
            // the changed one.
            if((rfid.BYTES.Length > 0) && !rfid.BYTES.SequenceEqual(BYTES))
            {
                BYTES = rfid.BYTES;
                return rfid;
            }

            return null;
        }

        public override void Refresh()
        {
            // The byte positions match the constructor's reads, so a constructor followed directly
            // by Refresh leaves BYTES as it was.
            BYTES[0] = flags;
            BYTES[1] = ss;
            BYTES[2] = es;
            BYTES[3] = cr;
            BYTES[4] = lf;
        }
    }
}
