using System;
using System.Text;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// Flasher F/W infor (14BC1)
    /// </summary>
    [Serializable]
    public class Mx5SettingFlasherFwInfo : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 20225;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;

        byte[] hwid;
        UInt32 uid;

        public Mx5SettingFlasherFwInfo(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // The first 12 bytes are the HWID and a little-endian UInt32 UID follows at offset 12,
            // so at least 16 bytes are required.
            this.hwid = new byte[12];

            Array.Copy(this.BYTES, this.hwid, 12);

            this.uid = BitConverter.ToUInt32(this.BYTES, 12);

            this.NAME = "FLASHER F/W INFO";
        }
        /// <summary>
        /// UID
        /// </summary>
        public UInt32 UID
        {
            get { return this.uid; }
        }
        /// <summary>
        /// HWID
        /// </summary>
        public byte[] HWID
        {
            get { return this.hwid; }
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingFlasherFwInfo.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
        /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingFlasherFwInfo setting = (Mx5SettingFlasherFwInfo)NewSetting;
            if (!setting.BYTES.SequenceEqual(this.BYTES))
            {
                this.BYTES = setting.BYTES;
                Array.Copy(this.BYTES, this.hwid, 12);
                this.uid = BitConverter.ToUInt32(this.BYTES, 12);
                return setting;
            }

            return null;
        }
        public override void Refresh()
        {
            // Writes back the cached HWID and UID into the setting bytes.
            Array.Copy(this.hwid, 0, this.BYTES, 0, 12);
            Array.Copy(BitConverter.GetBytes(uid), 0, this.BYTES, 12, 4);
        }
    }
}
