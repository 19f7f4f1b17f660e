/*
 * Setting 0x3000 holds a 32-bit value read from the first four of its raw bytes, and VERSION
 * formats it through Mx5UID.GetVersion. GetProfile wraps the current bytes under the fixed id.
 * Update compares only the decoded values and, when they differ, stores the new value as four
 * fresh bytes and returns the new setting.
 */
using System;
using System.Text;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingBl3Id : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x3000;
        public const UInt16 SETTING_NO = 0x00;

        public Mx5SettingBl3Id(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "App BL3ID";
        }

        public UInt32 BL3ID
        {
            // Machine byte order; throws when fewer than four bytes are present.
            get { return BitConverter.ToUInt32(BYTES, 0); }
        }

        public String VERSION
        {
            get { return Mx5UID.GetVersion(BL3ID); }
        }
        
        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBl3Id BL3IdSetting = (Mx5SettingBl3Id)NewSetting;
            if (BL3ID != BL3IdSetting.BL3ID)
            {
                // Bytes past the fourth are not carried over.
                BYTES = BitConverter.GetBytes(BL3IdSetting.BL3ID);
                return BL3IdSetting;
            }
            return null;
        }

        public override void Refresh()
        {

        }
    }
}
