/*
 * Setting 0x540F whose first byte is a control byte, with bit 0 as the enable flag. The
 * constructor caches that byte in ctrl and needs at least one byte, or it throws. ENABLE edits
 * only ctrl, and Refresh copies ctrl back into BYTES[0], so Refresh must run before GetProfile for
 * the change to be sent. Update compares first bytes only.
 */
using System;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingBarcodeDaylight : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x540F;
        public const UInt16 SETTING_NO = 0x00;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        private Byte ctrl;

        public Mx5SettingBarcodeDaylight(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // Throws when the profile value is empty.
            ctrl = BYTES[0];
            NAME = "BARCODE Daylight";
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeDaylight Daylight = (Mx5SettingBarcodeDaylight)NewSetting;
            // An incoming setting with no bytes is ignored.
            if (Daylight.BYTES.Length > 0)
            {
                // Only the first byte is compared; differences in later bytes do not count as a
                // change.
                if (Daylight.BYTES[0] != BYTES[0])
                {
                    BYTES = Daylight.BYTES;
                    // Re-syncs the cache so a later Refresh writes the adopted value back.
                    ctrl = BYTES[0];
                    return Daylight;
                }
            }

            return null;
        }

        public override void Refresh()
        {
            BYTES[0] = ctrl;
        }

        public Boolean ENABLE
        {
            set
            {
                if (value)
                {
                    // Sets bit 0 and keeps the others; ctrl 0x06 becomes 0x07.
                    ctrl |= 0x01;
                }
                else
                {
                    // Clears bit 0 and keeps the others; 0x07 becomes 0x06.
                    ctrl &= 0xFE;
                }
            }

            get
            {
                return ((ctrl & 0x01) != 0x00);
            }
        }
    }
}
