/*
 * Holds the start-sentinel character record for barcode output, ID 0x5401: a record with any bytes
 * counts as enabled, and its first byte is the character. Update treats any difference in length
 * or content as a change, so an empty new record against a stored character reports a change that
 * removes it.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeSs : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5401;
        public const ushort SETTING_NO = 0x0000;

        public Mx5SettingBarcodeSs(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "Barcode SS";
        }

        public bool ENABLED { get { return BYTES.Length > 0; } }
        
        public char SS
        {
            get
            {
                // Reads the first byte as a character; this throws when the record is empty, so
                // check ENABLED first.
                return Convert.ToChar(BYTES[0]);
            }
            set
            {
                BYTES[0] = Convert.ToByte(value);
            }
        }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeSs NewBarcodeSs = (Mx5SettingBarcodeSs)NewSetting;
            if (!NewBarcodeSs.BYTES.SequenceEqual(BYTES))
            {
                BYTES = NewBarcodeSs.BYTES;
                return NewBarcodeSs;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
