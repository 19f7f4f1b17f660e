/*
 * Wraps the profile holding an application name as raw bytes and rebuilds a profile from them.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingAppName : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x4001;
        public const UInt16 SETTING_NO = 0;

        public Mx5SettingAppName(Mx5BL3Profile Profile) : base(Profile) 
        {
            this.NAME = "App Name";
        }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile Profile = new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingAppName.SETTING_ID), new Mx5TLV(0x24, (byte)(this.BYTES.Length), this.BYTES));
            return Profile;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingAppName Clone = (Mx5SettingAppName)NewSetting;

            // The change test compares the BYTES contents element by element. When they differ, the
            // clone's byte array is taken over by reference and the clone is returned; otherwise
            // the result is null.
            if (!Enumerable.SequenceEqual(BYTES, Clone.BYTES))
            {
                this.BYTES = Clone.BYTES;
                return Clone;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
