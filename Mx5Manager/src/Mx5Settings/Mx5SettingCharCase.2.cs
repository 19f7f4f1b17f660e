/*
 * Setting 0x5102 whose first raw byte is a case-conversion code, with the values listed by
 * CaseConvert. The constructor caches the byte in cc and needs at least one byte. CASE edits only
 * the cache, and Refresh writes it back into BYTES[0], so Refresh must precede GetProfile. Update
 * compares the incoming setting's cached value against this one's.
 */
using System;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingCharCase: Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x5102;
        public const UInt16 SETTING_NO = 0x00;

        private Byte cc;

        public Mx5SettingCharCase(Mx5BL3Profile Profile): base(Profile)
        {
            cc = BYTES[0];
            NAME = "Character Case";
        }

        public Byte CASE
        {
            set { cc = value; }
            get { return cc; }
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingCharCase CC = (Mx5SettingCharCase)NewSetting;
            // Compares caches rather than bytes, so an edit made through CASE but not yet
            // refreshed still counts.
            if (CC.CASE != cc)
            {
                // Only BYTES is adopted; cc keeps this object's previous value.
                BYTES = CC.BYTES;
                return CC;
            }
            return null;
        }

        public override void Refresh()
        {
            BYTES[0] = cc;
        }
    }

    /// <summary>
    /// Values of Mx5SettingCharCase.CASE.
    /// </summary>
    public enum CaseConvert : byte { AsIs = 0, UpperCase = 1, LowerCase = 2 }
}
