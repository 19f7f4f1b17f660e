/*
 * Carries a four-byte challenge, ID 0x4F02, drawn from the cryptographic random number generator
 * when the object is built. Refresh copies RAND over the start of BYTES, so BYTES must be at least
 * as long as RAND, and GetProfile sends the random bytes only after Refresh. Update adopts
 * differing incoming bytes but leaves RAND as it is.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingFlasherChallenge : Mx5Setting
    {
        public const ushort SETTING_ID = 0x4F02;
        public const ushort SETTING_NO = 0x0000;

        private byte[] Rnd;

        public Mx5SettingFlasherChallenge(Mx5BL3Profile Profile)
            : base(Profile)
        {
            Rnd = new byte[4];
            using (RandomNumberGenerator r = RandomNumberGenerator.Create())
            {
                r.GetBytes(Rnd);
            }
            NAME = "FLASHER CHALLENGE";
        }

        /// <summary>
        /// Refresh copies a replacement array of any length in full.
        /// </summary>
        public byte[] RAND { get { return Rnd; } set { Rnd = value; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingFlasherChallenge NewChallenge = (Mx5SettingFlasherChallenge)NewSetting;
            if (!NewChallenge.BYTES.SequenceEqual(BYTES))
            {
                BYTES = NewChallenge.BYTES;
                return NewChallenge;
            }
            return null;
        }

        public override void Refresh()
        {
            Array.Copy(Rnd, 0, BYTES, 0, Rnd.Length);
        }
    }
}
