/*
 * Holds the one-byte RFID-LF data format record and packs it into a profile entry under ID 0x5314
 * with TLV tag 0x24. Update looks only at the first byte: an empty incoming record is never a
 * change. A differing first byte makes this record adopt the incoming bytes and return that
 * record.
 */
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingEmDataFormat : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5314;
        public const ushort SETTING_NO = 0x0000;

        private byte format = 0x00;

        public Mx5SettingEmDataFormat(Mx5BL3Profile Profile) : base(Profile)
        {
            NAME = "RFID-LF data format";
            if (BYTES.Length > 0) format = BYTES[0];
        }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingEmDataFormat NewEmDataFormat = (Mx5SettingEmDataFormat)NewSetting;
            //assume only one byte
            if(NewEmDataFormat.BYTES.Length>0 && NewEmDataFormat.BYTES[0] != BYTES[0])
            {
                BYTES = NewEmDataFormat.BYTES;
                return NewEmDataFormat;
            }
            return null;
        }

        public override void Refresh()
        {
            BYTES[0] = format;
        }
    }
}
