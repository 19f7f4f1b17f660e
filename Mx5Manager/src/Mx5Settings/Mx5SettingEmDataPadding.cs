/*
 * Maps a four-byte RFID-LF padding setting onto four cached bytes: decimal limit, decimal padding
 * option, hexadecimal limit and hexadecimal padding option, in that order. The constructor fills
 * the fields from BYTES, and the properties edit only the fields. Refresh must run for field edits
 * to appear in the bytes GetProfile sends. Any value whose length is not exactly four is treated
 * as unusable: the constructor skips it, GetProfile returns null and Refresh does nothing.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// RFID-LF (14BE5) 3.5.2.6 
    /// </summary>
    [Serializable]
    public class Mx5SettingEmDataPadding : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 21269;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        byte decOptionLimit;
        byte decPaddingOption;
        byte hexOptionLimit;
        byte hexPaddingOption;

        public Mx5SettingEmDataPadding(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // The early return also skips the NAME assignment, so the fields stay 0 and NAME keeps
            // whatever the base constructor set.
            if (this.BYTES.Length != 4)
                return;

            this.decOptionLimit = this.BYTES[0];
            this.decPaddingOption = this.BYTES[1];
            this.hexOptionLimit = this.BYTES[2];
            this.hexPaddingOption = this.BYTES[3];

            this.NAME = "RFID-LF data padding";
        }
        /// <summary>
        /// Decimal data limit to apply option2/3
        /// </summary>
        public byte DEC_OPTION_LIMIT
        {
            get { return this.decOptionLimit; }
            set { this.decOptionLimit = value; }
        }
        /// <summary>
        /// Decimal data padding option
        /// </summary>
        public byte DEC_PADDING_OPTION
        {
            get { return this.decPaddingOption; }
            set { this.decPaddingOption = value; }
        }
        /// <summary>
        /// Hexdecimal data limit to apply option2/3
        /// </summary>
        public byte HEX_OPTION_LIMIT
        {
            get { return this.hexOptionLimit;  }
            set { this.hexOptionLimit = value; }
        }
        /// <summary>
        /// Hexdecimal data padding option
        /// </summary>
        public byte HEX_PADDING_OPTION
        {
            get { return this.hexPaddingOption; }
            set { this.hexPaddingOption = value; }
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            // The profile is built before the length check, so Convert.ToByte can still throw for
            // a value over 255 bytes, even though only a four-byte value is returned.
            Mx5BL3Profile profile =  new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingEmDataPadding.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));

            if (this.BYTES.Length == 4)
                return profile;

            return null;
        }
        /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingEmDataPadding setting = (Mx5SettingEmDataPadding)NewSetting;

            if (setting.BYTES.Length != 0)
            {
                // Only a four-byte new value is adopted. Only BYTES is replaced, so the cached
                // fields keep their earlier values, and Refresh copies those fields into BYTES.
                if (setting.BYTES.Length == 4)
                {
                    if (!setting.BYTES.SequenceEqual(this.BYTES))
                    {
                        this.BYTES = setting.BYTES;

                        return setting;
                    }
                }
            }

            return null;
        }
        public override void Refresh()
        {
            if (this.BYTES.Length != 4)
                return;

            // The byte order here must match the constructor's reads.
            this.BYTES[0] = this.decOptionLimit;
            this.BYTES[1] = this.decPaddingOption;
            this.BYTES[2] = this.hexOptionLimit;
            this.BYTES[3] = this.hexPaddingOption;
        }
    }
}
