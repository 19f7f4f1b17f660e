/*
 * Treats this setting's payload as opaque bytes: GetProfile wraps them in a tag 0x24 TLV, and
 * Update copies the incoming bytes without comparing them.
 */
using System;

using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingScConf : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x5500;
        public const UInt16 SETTING_NO = 0x0000;

        public Mx5SettingScConf(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "SC Config";
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile
            (
                new Mx5BL3ProfileID(SETTING_ID),
                new Mx5TLV(0x24, (Byte)BYTES.Length, BYTES)
            );
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            // The copy always happens, and null is returned even when the bytes differ, so this
            // setting never reports itself changed.
            BYTES = NewSetting.BYTES;

            return null;
        }

        public override void Refresh()
        {
        }
    }
}
