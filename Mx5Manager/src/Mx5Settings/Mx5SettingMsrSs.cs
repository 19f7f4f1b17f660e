/*
 * Wraps the start-sentinel payload held in BYTES by the base setting. GetProfile packs BYTES under
 * SETTING_ID into a TLV with tag 0x24 and a byte-cast length. Update takes over the other
 * setting's bytes when they differ and returns null when they match. SS edits byte 0 of BYTES in
 * place, so Refresh has no working copy to write back.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
	/// <summary>
	/// Start-sentinel setting; an empty payload means no sentinel is configured.
	/// </summary>
	[Serializable]
	public class Mx5SettingMsrSs : Mx5Setting
	{
        public const ushort SETTING_ID = 0x5221;
        public const ushort SETTING_NO = 0;
        public const ushort SSID = SETTING_ID, SINDEX = SETTING_NO;

        public Mx5SettingMsrSs(Mx5BL3Profile Profile)
            :base(Profile)
        {
            this.NAME = "MSR SS";
        }

        public override Mx5BL3Profile GetProfile()
        {
             return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID),new Mx5TLV(0x24,(byte)BYTES.Length,BYTES) );
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            // The cast throws InvalidCastException for any other setting type.
            Mx5SettingMsrSs newSetting = (Mx5SettingMsrSs)NewSetting;

            // Both lengths and contents must match, so a shorter or longer payload counts as a
            // change.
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

        public char SS 
        { 
            // Reads the first byte as a character. An empty payload throws.
            get { return Convert.ToChar(BYTES[0]); }
            // Convert.ToByte throws for characters above 255.
            set { BYTES[0] = Convert.ToByte(value); }
        }
		 
	}
}
