/*
 * Holds the barcode CR record, ID 0x5403, where having any bytes at all means enabled; no byte
 * content is read here. Update adopts the new bytes when the sequences differ in length or
 * content, so switching between empty and non-empty is reported as a change. It returns null when
 * they match.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeCr : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5403;
        public const ushort SETTING_NO = 0x0000;

        public Mx5SettingBarcodeCr(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "Barcode CR";
        }

        public bool ENABLED { get { return BYTES.Length > 0; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeCr NewBarcodeCr = (Mx5SettingBarcodeCr)NewSetting;
            if (!NewBarcodeCr.BYTES.SequenceEqual(BYTES))
            {
                BYTES = NewBarcodeCr.BYTES;
                return NewBarcodeCr;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
