/*
 * Setting 0x5420 whose first raw byte is a format code. The code is cached in format at
 * construction when bytes exist, and stays 0 otherwise. Refresh writes the cache back into
 * BYTES[0] and needs a non-empty array. Update looks only at the first byte and adopts the
 * incoming array when it differs.
 */
using System;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingBarcodeFormat : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x5420;
        public const UInt16 SETTING_NO = 0x00;

        private Byte format;

        public Mx5SettingBarcodeFormat(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "BARCODE format";
            if (BYTES != null && BYTES.Length > 0)
                format = BYTES[0];
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeFormat BarcodeFormat = (Mx5SettingBarcodeFormat)NewSetting;
            // An incoming setting with no bytes is ignored. This side's BYTES[0] is still read, so
            // it must be non-empty.
            if (BarcodeFormat.BYTES.Length > 0)
            {
                if (BarcodeFormat.BYTES[0] != BYTES[0])
                {
                    BYTES = BarcodeFormat.BYTES;
                    // Re-syncs the cache so Refresh does not restore the old code.
                    format = BYTES[0];
                    return BarcodeFormat;
                }
            }

            return null;
        }

        public override void Refresh()
        {
            BYTES[0] = format;
        }

    }
}
