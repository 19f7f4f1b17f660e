/*
 * Carries profile setting 0x5223 as an opaque byte array. GetProfile wraps it in a tag-0x24 TLV,
 * Update replaces it when the contents differ, and ENABLED reports whether it has any bytes.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
	[Serializable]
	public class Mx5SettingMsrCr : Mx5Setting 
	{
        public const ushort SETTING_ID = 0x5223;
        public const ushort SETTING_NO = 0;
        public const ushort SSID = SETTING_ID, SINDEX = SETTING_NO;

        public Mx5SettingMsrCr(Mx5BL3Profile Profile)
            : base(Profile)
        {
            this.NAME = "MSR CR";
        }

		public override Mx5BL3Profile GetProfile()
		{
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
		}

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingMsrCr newSetting = (Mx5SettingMsrCr)NewSetting;
            // Both arrays must be non-null. Equal contents return null for no change; otherwise
            // the incoming reference is adopted without copying.
            if (newSetting.BYTES.SequenceEqual(this.BYTES))
            {
                return null;
            }
            else
            {
                this.BYTES = newSetting.BYTES;
                return newSetting;
            }
        }

        public override void Refresh()
        {
        }

        public bool ENABLED
        {
            get { return (this.BYTES.Length != 0); }
        }
    }
}
