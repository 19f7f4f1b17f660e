/*
 * Decodes a five-byte RFID-LF dump setting into a flag byte followed by the ss, es, cr and lf
 * bytes. Callers can toggle individual flag bits and set the SS and ES characters. Edits change
 * only the cached fields, and Refresh copies all five back into BYTES at their original offsets
 * for GetProfile to send. Update replaces BYTES with any differing non-empty value and reloads all
 * five fields from it, so cached edits that were not yet refreshed are discarded.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// RFID-LF data output format dump (14BE1) 3.5.2.2
    /// </summary>
    [Serializable]
    public class Mx5SettingEmDump : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 21265;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        byte flags;
        byte ss;
        byte es;
        byte cr;
        byte lf;

        public Mx5SettingEmDump(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // BYTES must hold at least five bytes; a shorter value throws IndexOutOfRangeException
            // here.
            this.flags = this.BYTES[0];
            this.ss = this.BYTES[1];
            this.es = this.BYTES[2];
            this.cr = this.BYTES[3];
            this.lf = this.BYTES[4];

            this.NAME = "RFID-LF dump";
        }
        /// <summary>
        /// SS output option
        /// </summary>
        public bool SS_ENABLED
        {
            // Bit layout of flags: 0x40 SS, 0x20 ES, 0x10 CR, 0x08 LF, 0x04 HEX, and the low two
            // bits for padding. Each clear mask is the complement of its bit; for example, 0xBF
            // clears only 0x40.
            get { return (this.flags & 0x40) == 0 ? false : true; }
            set
            {
                if (value)
                    this.flags |= 0x40;
                else
                    this.flags &= 0xBF;
            }
        }
        /// <summary>
        /// ES output option
        /// </summary>
        public bool ES_ENABLED
        {
            get { return (this.flags & 0x20) == 0 ? false : true; }
            set
            {
                if (value)
                    this.flags |= 0x20;
                else
                    this.flags &= 0xDF;
            }
        }
        /// <summary>
        /// CR output option
        /// </summary>
        public bool CR_ENABLED
        {
            get { return (this.flags & 0x10) == 0 ? false : true; }
            set
            {
                if (value)
                    this.flags |= 0x10;
                else
                    this.flags &= 0xEF;
            }
        }
        /// <summary>
        /// LF output option
        /// </summary>
        public bool LF_ENABLED
        {
            get { return (this.flags & 0x08) == 0 ? false : true; }
            set
            {
                if (value)
                    this.flags |= 0x08;
                else
                    this.flags &= 0xF7;
            }
        }
        /// <summary>
        /// Hex/Dec output option
        /// </summary>
        public bool HEX
        {
            get { return (this.flags & 0x04) == 0 ? false : true; }
            set
            {
                if (value)
                    this.flags |= 0x04;
                else
                    this.flags &= 0xFB;
            }
        }
        /// <summary>
        /// Data padding option
        /// </summary>
        public byte PADDING
        {
            // Padding occupies bits 0 and 1, so it reads as 0 to 3.
            get { return (byte)(this.flags & 0x03); }
            set
            {
                // value is OR'd without masking. With flags 0x47 and value 2 the result is 0x44 |
                // 0x02 = 0x46, but a value above 3 would also set flag bits such as HEX.
                this.flags &= 0xFC;
                this.flags |= value;
            }
        }
        /// <summary>
        /// SS character
        /// </summary>
        public char SS
        {
            // Convert.ToChar maps the byte to the char with the same code, 0 to 255.
            get { return Convert.ToChar(this.ss); }
            // Convert.ToByte throws OverflowException for a char above 255.
            set { this.ss = Convert.ToByte(value); }
        }
        /// <summary>
        /// ES character
        /// </summary>
        public char ES
        {
            get { return Convert.ToChar(this.es); }
            set { this.es = Convert.ToByte(value); ; }
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingEmDump.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
        /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingEmDump dump = (Mx5SettingEmDump)NewSetting;

            if (dump.BYTES.Length != 0)
            {
                // Any difference in any byte triggers adoption. The length check above only rules
                // out empty values, while the reloads below still need five bytes.
                if (!dump.BYTES.SequenceEqual(this.BYTES))
                {
                    this.BYTES = dump.BYTES;
                    this.flags = this.BYTES[0];
                    this.ss = this.BYTES[1];
                    this.es = this.BYTES[2];
                    this.cr = this.BYTES[3];
                    this.lf = this.BYTES[4];
                    return dump;
                }
            }

            return null;
        }
        public override void Refresh()
        {
            // cr and lf have no accessors, so they are written back as they were read.
            this.BYTES[0] = this.flags;
            this.BYTES[1] = this.ss;
            this.BYTES[2] = this.es;
            this.BYTES[3] = this.cr;
            this.BYTES[4] = this.lf;
        }
    }
}
