/*
 * Setting 0x5423 keeps its raw bytes exactly as received and caches nothing. Update replaces them
 * when length or any byte differs, returning the new setting, and returns null otherwise. ENABLED
 * reports whether any byte is present. GetProfile wraps the current bytes under the fixed id.
 */
using System;
using System.Linq;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingBarcodeCr: Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x5423;
        public const UInt16 SETTING_NO = 0x00;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        public Mx5SettingBarcodeCr(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "Barcode CR";
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeCr BarcodeCr = (Mx5SettingBarcodeCr)NewSetting;

            // SequenceEqual compares lengths as well as contents, so an added or removed byte also
            // counts as a change.
            if (!BarcodeCr.BYTES.SequenceEqual(BYTES))
            {
                BYTES = BarcodeCr.BYTES;
                return BarcodeCr;
            }

            return null;
        }

        /// <summary>
        /// There are no cached fields to write back into BYTES.
        /// </summary>
        public override void Refresh()
        {

        }

        public Boolean ENABLED
        {
            get { return (BYTES.Length != 0); }
        }
    }
}
