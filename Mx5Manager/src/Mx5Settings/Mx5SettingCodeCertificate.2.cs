using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// Secure CodeCert Setting
    /// </summary>
    [Serializable]
    public class Mx5SettingCodeCertificate : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 0x3204;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0x0000;

        /// <summary>
        /// The certificate is kept only as the raw profile bytes; no fields are decoded from it.
        /// </summary>
        public Mx5SettingCodeCertificate(Mx5BL3Profile Profile)
            : base(Profile)
        {
            this.NAME = "CODE CERTIFICATE";
        }
        /// <summary>
        /// Get CODE CERT Value
        /// </summary>
        public byte[] CERT
        {
            get { return this.BYTES; }
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            // The length is written as one byte, so Convert.ToByte throws when the certificate
            // exceeds 255 bytes.
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingCodeCertificate.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
         /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingCodeCertificate setting = (Mx5SettingCodeCertificate)NewSetting;
            // Compares element by element, so an equal copy of the same bytes does not trigger an
            // upload.
            if (!setting.BYTES.SequenceEqual(this.BYTES))
            {
                // Takes the new array reference itself, so both settings then share one buffer.
                this.BYTES = setting.BYTES;
                return setting;
            }

            return null;
        }
        public override void Refresh()
        {
        }
    }
}
