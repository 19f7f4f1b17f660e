/*
 * Keeps the character-case byte of ID 0x5102 in a private copy taken from the first record byte at
 * construction. CASE edits that copy, and Refresh writes it back into the record.
 */
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingCharCase : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5102;
        public const ushort SETTING_NO = 0x0000;

        private byte cc = 0x00;

        public Mx5SettingCharCase(Mx5BL3Profile Profile)
            : base(Profile)
        {
            cc = BYTES[0];
            NAME = "Character Case";
        }

        public byte CASE { get { return cc; } set { cc = value; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingCharCase NewCharCase = (Mx5SettingCharCase)NewSetting;
            // Compares against the private copy rather than BYTES, so an edit made through CASE
            // but not yet refreshed counts as the stored value.
            if (NewCharCase.CASE != cc)
            {
                BYTES = NewCharCase.BYTES;
                return NewCharCase;
            }
            return null;
        }

        public override void Refresh()
        {
            BYTES[0] = cc;
        }
    }
}
