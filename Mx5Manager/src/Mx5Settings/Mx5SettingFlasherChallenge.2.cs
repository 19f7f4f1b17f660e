/*
 * Generates a fresh 4-byte random challenge for the flasher each time the setting is constructed,
 * using RNGCryptoServiceProvider. The challenge is held apart from BYTES until Refresh copies it
 * into the front of BYTES, which GetProfile sends. Update compares only BYTES.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// Flasher random challenge (23902)
    /// </summary>
    [Serializable]
    public class Mx5SettingFlasherChallenge : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 20226;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;

        byte[] Rnd;

        public Mx5SettingFlasherChallenge(Mx5BL3Profile Profile)
            : base(Profile)
        {
            this.Rnd = new byte[4];

            // The using block disposes the generator once the four bytes are filled.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(this.Rnd);
            }

            this.NAME = "FLASHER CHALLENGE";
        }
        /// <summary>
        /// Random 32 bits value
        /// </summary>
        public byte[] RAND
        {
            get { return this.Rnd; }
            // A replacement array may have any length. Refresh copies all of it, so it must not be
            // longer than BYTES.
            set { this.Rnd = value; }
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingFlasherChallenge.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
         /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingFlasherChallenge setting = (Mx5SettingFlasherChallenge)NewSetting;
            if (!setting.BYTES.SequenceEqual(this.BYTES))
            {
                this.BYTES = setting.BYTES;
                return setting;
            }

            return null;
        }
        public override void Refresh()
        {
            // Copies Rnd over the first Rnd.Length bytes of BYTES and leaves any later bytes
            // unchanged. It throws if BYTES is shorter than Rnd.
            Array.Copy(this.Rnd, 0, this.BYTES, 0, this.Rnd.Length);
        }
    }
}
