/*
 * Wraps the profile holding an application name as raw value bytes. GetProfile rebuilds a profile
 * under SETTING_ID from BYTES, and Update takes over another setting's bytes when their contents
 * differ.
 */
using System;
using System.Linq;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// Application name setting, stored as raw value bytes.
    /// </summary>
    [Serializable]
    public class Mx5SettingAppName : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x4001;
        public const UInt16 SETTING_NO = 0x00;

        public Mx5SettingAppName(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "App Name";
        }

        public override Mx5BL3Profile GetProfile()
        {
            // The length byte keeps only the low eight bits of BYTES.Length, e.g. 300 bytes give
            // 44.
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            // A setting of another type makes this cast throw.
            Mx5SettingAppName AppNameSetting = (Mx5SettingAppName)NewSetting;
            if (!Enumerable.SequenceEqual(BYTES, AppNameSetting.BYTES))
            {
                // Shares the new setting's byte array instead of copying it.
                BYTES = AppNameSetting.BYTES;
                return AppNameSetting;
            }
            // Null tells the caller the bytes were equal and nothing changed.
            return null;
        }

        public override void Refresh()
        {

        }
    }
}
