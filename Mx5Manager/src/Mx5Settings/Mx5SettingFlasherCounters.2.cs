/*
 * Decodes three unsigned 32-bit counters (max, used and fail) from offsets 0, 4 and 8 of the
 * setting value, in BitConverter's machine byte order. Only the max count is exposed and editable,
 * through COUNTS. Refresh encodes all three back into the same offsets for GetProfile to send as
 * BYTES.
 */
using System;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// Dalbeto flasher counters (23900)
    /// </summary>
    [Serializable]
    public class Mx5SettingFlasherCounters : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 20224;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;

        UInt32 MaxCount;
        UInt32 UsedCount;
        UInt32 FailCount;

        public Mx5SettingFlasherCounters(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // BYTES must hold at least 12 bytes, or BitConverter throws.
            this.MaxCount = BitConverter.ToUInt32(this.BYTES, 0);
            this.UsedCount = BitConverter.ToUInt32(this.BYTES, 4);
            this.FailCount = BitConverter.ToUInt32(this.BYTES, 8);
            this.NAME = "FLASHER COUNTERS";
        }
        /// <summary>
        /// Get counts of flashing
        /// </summary>
        public UInt32 COUNTS
        {
            get { return this.MaxCount; }
            set { this.MaxCount = value; }
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingFlasherCounters.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
         /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingFlasherCounters setting = (Mx5SettingFlasherCounters)NewSetting;
            // Only the max count is compared, so a new value that differs only in the used or fail
            // counts is not adopted.
            if (this.COUNTS != setting.COUNTS)
            {
                // All three counters are reloaded along with BYTES, so a later Refresh keeps the
                // new values. With a max of 100 on a little-endian machine, the first four bytes
                // become 64 00 00 00.
                this.BYTES = NewSetting.BYTES;
                this.MaxCount = setting.MaxCount;
                this.UsedCount = setting.UsedCount;
                this.FailCount = setting.FailCount;
                return setting;
            }

            return null;
        }
        public override void Refresh()
        {
            Array.Copy(BitConverter.GetBytes(this.MaxCount), 0, this.BYTES, 0, 4);

            Array.Copy(BitConverter.GetBytes(this.UsedCount), 0, this.BYTES, 4, 4);

            Array.Copy(BitConverter.GetBytes(this.FailCount), 0, this.BYTES, 8, 4);
        }
    }
}
