/*
 * Holds a one-byte RFID-LF output format and caches the first byte of the setting value as format
 * in the constructor. Update adopts a new value only when its first byte differs. Refresh writes
 * the cached format back into the first byte.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// RFID-LF data output format EMUID (14BE4) 3.5.2.5
    /// </summary>
    [Serializable]
    public class Mx5SettingEmDataFormat : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 21268;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        byte format;

        public Mx5SettingEmDataFormat(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // An empty or null value leaves format at 0.
            if (this.BYTES != null && this.BYTES.Length != 0)
                this.format = this.BYTES[0];

            this.NAME = "RFID-LF data format";
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingEmDataFormat.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
        /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingEmDataFormat setting = (Mx5SettingEmDataFormat)NewSetting;

            // An empty new value is ignored. A non-empty one also needs this instance's BYTES to
            // be non-empty for the index below.
            if (setting.BYTES.Length != 0)
            {
                if (setting.BYTES[0] != this.BYTES[0])
                {
                    this.BYTES = setting.BYTES;
                    return setting;
                }
            }

            return null;
        }
        public override void Refresh()
        {
            // format is assigned only in the constructor, so this restores the first byte seen at
            // construction. It throws if BYTES is empty.
            this.BYTES[0] = this.format;
        }
    }
}
