/*
 * Holds profile setting 0x5304 and reads byte 0 into a format field at construction. The field has
 * no setter, so Refresh writes the constructed value back to byte 0. GetProfile sends the bytes in
 * a tag-0x24 TLV.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
	[Serializable]
	public class Mx5SettingRfidDataFormat : Mx5Setting
	{
        public const ushort SETTING_ID = 0x5304;
        public const ushort SETTING_NO = 0;
        public const ushort SSID = SETTING_ID, SINDEX = SETTING_NO;

        byte format;

        public Mx5SettingRfidDataFormat(Mx5BL3Profile Profile)
            :base(Profile)
        {
            this.NAME = "RFID data format";
            // An empty value leaves format at 0.
            if (BYTES.Length != 0) format = BYTES[0];
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingRfidDataFormat newSetting = (Mx5SettingRfidDataFormat)NewSetting;

            // Compares byte 0 only. An empty incoming value reports no change, and this value must
            // be non-empty for the comparison.
            if ((newSetting.BYTES.Length != 0) && (newSetting.BYTES[0] != this.BYTES[0]))
            {
                this.BYTES = newSetting.BYTES;
                return newSetting;
            }
            else
            {
                return null;
            }
        }

        public override void Refresh()
        {
            BYTES[0] = format; 
        }
    }
}
