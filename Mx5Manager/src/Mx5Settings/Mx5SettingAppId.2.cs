/*
 * Setting 0x4000 holds a 32-bit value read from the first four of its raw bytes, and VERSION
 * formats that value through Mx5UID.GetVersion. GetProfile wraps the current bytes in a TLV under
 * the fixed setting id. Update compares only the decoded 32-bit values and copies the new one in
 * when they differ.
 */
using System;
using System.Text;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingAppId : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x4000;
        public const UInt16 SETTING_NO = 0x00;

        public Mx5SettingAppId(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "App ID";
        }

        public UInt32 APPID
        {
            // BitConverter reads in machine byte order and throws when fewer than four bytes are
            // present.
            get { return BitConverter.ToUInt32(BYTES, 0); }
        }

        public String VERSION
        {
            get { return Mx5UID.GetVersion(APPID); }
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingAppId AppIdSetting = (Mx5SettingAppId)NewSetting;
            if (APPID != AppIdSetting.APPID)
            {
                // Fresh four-byte array: any bytes past the fourth in either setting are not
                // carried over.
                BYTES = BitConverter.GetBytes(AppIdSetting.APPID);
                return AppIdSetting;
            }
            return null;
        }

        /// <summary>
        /// No fields are cached apart from BYTES, so there is nothing to write back.
        /// </summary>
        public override void Refresh()
        {

        }
    }
}
