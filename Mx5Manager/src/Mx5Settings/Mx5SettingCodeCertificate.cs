/*
 * Holds the code certificate record, ID 0x3204, as opaque bytes that CERT returns directly and
 * GetProfile packs under TLV tag 0x24, whose one-byte length requires at most 255 bytes. Update
 * adopts the incoming bytes when they differ in length or content and returns the new record, or
 * null when they are equal.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingCodeCertificate : Mx5Setting
    {
        public const ushort SETTING_ID = 0x3204;
        public const ushort SETTING_NO = 0x0000;

        public Mx5SettingCodeCertificate(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "CODE CERTIFICATE";
        }

        public byte[] CERT { get { return BYTES; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingCodeCertificate NewCodeCert = (Mx5SettingCodeCertificate)NewSetting;
            if (!NewCodeCert.BYTES.SequenceEqual(BYTES))
            {
                BYTES = NewCodeCert.BYTES;
                return NewCodeCert;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
