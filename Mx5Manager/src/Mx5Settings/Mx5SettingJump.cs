/*
 * Reads profile setting 0x3300 as two 32-bit values, an address at byte 0 and an entry at byte 4.
 * GetProfile sends the raw bytes back unchanged in a tag-0x24 TLV.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
            
    public class Mx5SettingJump: Mx5Setting
    {
        public const ushort SETTING_ID = 0x3300;
        public const ushort SETTING_NO = 0;

        uint Address;
        uint Entry;

        public Mx5SettingJump(Mx5BL3Profile Profile)
            :base(Profile)
        {
            // Needs at least 8 bytes; BitConverter reads in the machine's byte order.
            Address = BitConverter.ToUInt32(BYTES,0);
            Entry   = BitConverter.ToUInt32(BYTES, 4);
            this.NAME = "JUMP";
        }


        public uint ADDRESS
        {
            get { return Address;  }
        }

        public uint ENTRY
        {
            get { return Entry;  }
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID),new Mx5TLV(0x24,(byte)BYTES.Length,BYTES));
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingJump newSetting = (Mx5SettingJump)NewSetting;

            // Compares the parsed values only. The new setting is returned, but its bytes are not
            // copied into this one.
            if (this.ADDRESS != newSetting.ADDRESS || this.ENTRY != newSetting.ENTRY)
            {
                return newSetting;
            }
            else
            {
                return null;
            }
        }
        public override void Refresh()
        {
        }
    }
}
