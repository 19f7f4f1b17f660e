/*
 * Wraps the profile holding an application ID, read as an unsigned 32-bit integer from the first
 * four value bytes. A version string is derived from that ID by Mx5UID.GetVersion.
 */
using System;
using System.Text;
using DraveDor.Mx5Profile;
using DraveDor;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingAppId : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x4000;
        public const UInt16 SETTING_NO = 0;

        public Mx5SettingAppId(Mx5BL3Profile Profile) : base(Profile) 
        {
            this.NAME = "App ID";
        }

        public UInt32 APPID
        {
            // Needs at least four value bytes, read in machine byte order.
            get { return BitConverter.ToUInt32(this.BYTES, 0); }
        }

        public string VERSION
        {
            get { return Mx5UID.GetVersion(APPID); }
        }

        public override Mx5BL3Profile GetProfile()
        {
            // Rebuilds a profile with TLV type 0x24; the length is cast to byte, so only lengths
            // up to 255 are carried exactly.
            Mx5BL3Profile Profile = new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingAppId.SETTING_ID), new Mx5TLV(0x24, (byte)(this.BYTES.Length), this.BYTES));
            return Profile;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingAppId Clone = (Mx5SettingAppId)NewSetting;
            
            // Returns the newer setting after taking its ID as four fresh bytes, or null when the
            // IDs already match.
            if (this.APPID != Clone.APPID)
            {
                this.BYTES = BitConverter.GetBytes(Clone.APPID);
                return Clone;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
