/*
 * Maps a four-byte RFID-HF padding setting onto four cached bytes: decimal limit, decimal padding
 * option, hexadecimal limit and hexadecimal padding option, in that order. Properties change only
 * these fields, and Refresh copies them into BYTES so GetProfile sends them. Unlike the fields,
 * BYTES may hold any length. GetProfile sends it as is, Update adopts any differing non-empty
 * value, and only a four-byte value is decoded into or refreshed from the fields.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// RFID-HF (14BD3) 3.5.1.6
    /// </summary>
    [Serializable]
    public class Mx5SettingRfidDataPadding : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 21253;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        byte decOptionLimit;
        byte decPaddingOption;
        byte hexOptionLimit;
        byte hexPaddingOption;

        public Mx5SettingRfidDataPadding(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // For other lengths the fields stay 0 and NAME is not set here.
            if (this.BYTES.Length != 4)
                return;

            this.decOptionLimit = this.BYTES[0];
            this.decPaddingOption = this.BYTES[1];
            this.hexOptionLimit = this.BYTES[2];
            this.hexPaddingOption = this.BYTES[3];
            this.NAME = "RFID-HF data padding";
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
            get { return this.hexOptionLimit; }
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
            // There is no length check here: whatever BYTES holds is sent, and Convert.ToByte
            // throws OverflowException above 255 bytes.
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingRfidDataPadding.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
        /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingRfidDataPadding setting = (Mx5SettingRfidDataPadding)NewSetting;

            if (setting.BYTES.Length != 0)
            {
                // SequenceEqual compares the length and each byte, so any change triggers
                // adoption.
                if (!setting.BYTES.SequenceEqual(this.BYTES))
                {
                    this.BYTES = setting.BYTES;

                    // A new value that is not four bytes is still adopted and returned. The fields
                    // keep their earlier values, and Refresh will then leave BYTES as adopted.
                    if (this.BYTES.Length == 4)
                    {
                        this.decOptionLimit = this.BYTES[0];
                        this.decPaddingOption = this.BYTES[1];
                        this.hexOptionLimit = this.BYTES[2];
                        this.hexPaddingOption = this.BYTES[3];
                    }

                    return setting;
                }
            }

            return null;
        }
        public override void Refresh()
        {
            // Guards the fixed indexes below against a value of any other length.
            if (this.BYTES.Length != 4)
                return;

            // The order matches the constructor's reads, so a refresh without edits leaves BYTES
            // unchanged.
            this.BYTES[0] = this.decOptionLimit;
            this.BYTES[1] = this.decPaddingOption;
            this.BYTES[2] = this.hexOptionLimit;
            this.BYTES[3] = this.hexPaddingOption;
        }
    }
}
