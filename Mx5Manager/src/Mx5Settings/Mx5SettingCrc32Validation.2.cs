/*
 * Reads a 12-byte setting value as three unsigned 32-bit numbers: an address, a size and a CRC32.
 * BitConverter decodes them in the machine's byte order at offsets 0, 4 and 8. The values are
 * cached once in the constructor and exposed read-only, and GetProfile sends the raw BYTES back
 * unchanged. Update compares the three decoded numbers and returns the new setting when any of
 * them differs, leaving this instance as it was.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// Secure crc32 Setting
    /// </summary>
    [Serializable]
    public class Mx5SettingCrc32Validation : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 0x3203;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0x0000;

        private UInt32 Address;
        private UInt32 Size;
        private UInt32 Crc32;

        public Mx5SettingCrc32Validation(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // BYTES must hold at least 12 bytes; shorter input makes BitConverter throw.
            this.Address = BitConverter.ToUInt32(this.BYTES, 0);

            this.Size = BitConverter.ToUInt32(this.BYTES, 4);

            this.Crc32 = BitConverter.ToUInt32(this.BYTES, 8);

            this.NAME = "CRC32";
        }
        /// <summary>
        /// Address
        /// </summary>
        public UInt32 ADDRESS
        {
            get { return this.Address; }
        }
        /// <summary>
        /// Size
        /// </summary>
        public UInt32 SIZE
        {
            get { return this.Size; }
        }
        /// <summary>
        /// CRC value
        /// </summary>
        public UInt32 CRC32
        {
            get { return this.Crc32; }
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            // Convert.ToByte throws OverflowException when BYTES is longer than 255 bytes, because
            // the length has to fit in one byte.
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingCrc32Validation.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
         /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingCrc32Validation setting = (Mx5SettingCrc32Validation)NewSetting;
            // Only the decoded numbers are compared, so bytes past offset 12 do not affect the
            // result.
            if (this.ADDRESS != setting.ADDRESS || this.SIZE != setting.SIZE || this.CRC32 != setting.CRC32)
            {
                return setting;

            }

            return null;
        }
        public override void Refresh()
        {
        }
    }
}
