/*
 * Holds profile setting 0x5302, whose byte 0 is a calibration value. That value is cached in a
 * field and edited through CALI. Refresh writes the field back to byte 0 before GetProfile sends
 * the bytes in a tag-0x24 TLV.
 */
using System;
using DraveDor.Mx5Profile;
	
namespace  Mx5Manager.Mx5Settings
{
	[Serializable]	
	public class Mx5SettingRfidCali : Mx5Setting
	{
        public const ushort SETTING_ID = 0x5302;
        public const ushort SETTING_NO = 0;
        public const ushort SSID = SETTING_ID, SINDEX = SETTING_NO;

        /// <summary>
        /// Loaded from byte 0 on construction and set through CALI; Refresh copies it into byte 0.
        /// </summary>
        byte cali;

        public Mx5SettingRfidCali(Mx5BL3Profile Profile)
            :base(Profile)
        {
            this.NAME = "RFID calibration";
            // An empty value leaves cali at 0.
            if (this.BYTES.Length != 0)
                cali = this.BYTES[0];
        }

        public byte CALI
        {
            get { return cali; }
            set { cali = value; }
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingRfidCali newSetting = (Mx5SettingRfidCali)NewSetting;

            // An empty incoming value counts as no change. Otherwise only byte 0 is compared,
            // which requires this value to be non-empty. The incoming array is adopted without
            // copying.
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
            // Needs at least one byte.
            BYTES[0] = cali;
        }
    }
}
