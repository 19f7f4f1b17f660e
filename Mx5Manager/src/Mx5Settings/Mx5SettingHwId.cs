/*
 * Wraps the raw value of profile setting 0x1001 and reads two 4-byte fields out of it: HWID from
 * offsets 2 to 5 and GROUPID from offsets 6 to 9. The array comes from the caller or from the base
 * profile constructor. GetProfile sends it back unchanged inside a tag-0x24 TLV, and Update
 * replaces it wholesale when the incoming contents differ.
 */
using System;
using System.Linq;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingHwId : Mx5Setting
    {
        public const ushort SETTING_ID = 0x1001;
        public const ushort SETTING_NO = 0;
    
        public Mx5SettingHwId()
            :base(SETTING_ID,SETTING_NO)
        {
            this.BYTES = new byte[0];
            this.NAME = "H/W ID";
        }

         public Mx5SettingHwId(byte[] HwId)
            :base(SETTING_ID,SETTING_NO)
        {
            this.BYTES = HwId;
            this.NAME = "H/W ID";
        }
        public Mx5SettingHwId(Mx5BL3Profile Profile)
            :base(Profile)
        {
            this.NAME = "H/W ID";
        }

        public byte[] HWID
        {
            get 
            {
                // Six bytes is the least needed to copy offsets 2 to 5; missing or shorter data
                // yields the fixed ASCII text "1800" instead of throwing.
                if (BYTES == null || BYTES.Length < 6)
                {
                    return new byte[] { (byte)'1', (byte)'8', (byte)'0', (byte)'0' };
                }

                byte[] HwId = new byte[4];
                Array.Copy(BYTES, 2, HwId, 0, 4);
                return HwId; 
            }
        }

        public byte[] GROUPID
        {
            get
            {
                byte[] GroupId = new byte[4];
                Array.Copy(BYTES, 6, GroupId, 0, 4);
                return GroupId;
            }
            set
            {
                // Writes straight into the current array, so the value must have at least 4 bytes
                // and BYTES at least 10.
                Array.Copy(value, 0, BYTES, 6, 4);
            }
        }
       

        public override  Mx5BL3Profile GetProfile()
        {
 	        // The TLV length field is a single byte, so the array length is cast to byte.
 	        return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID),new Mx5TLV(0x24,(byte)BYTES.Length,BYTES));
        }

        public static string GetString(byte[] Id)
        {
            if (Id.Length != 4)
            {
                return string.Empty;
            }
            // Any length other than exactly 4 gives an empty string.
            return Encoding.ASCII.GetString(Id);
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingHwId newSetting = (Mx5SettingHwId)NewSetting;

            // The same reference (including both null) or equal contents counts as no change and
            // returns null.
            if (newSetting.BYTES == BYTES || (newSetting.BYTES != null && BYTES != null && newSetting.BYTES.SequenceEqual(BYTES)))
            {
                return null;
            }
            else
            {
                // The incoming array reference is adopted, not copied.
                this.BYTES = newSetting.BYTES;
                return newSetting;
            }            
        }
        public override void Refresh()
        {
        }
    }
}
