/*
 * Holds the end-sentinel character record for barcode output, ID 0x5402: a record with any bytes
 * counts as enabled, and its first byte is the character. Update compares the full byte sequences,
 * adopts the new bytes on any difference and returns the new record, or null when they match.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeEs : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5402;
        public const ushort SETTING_NO = 0x0000;

        public Mx5SettingBarcodeEs(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "Barcode ES";
        }

        public bool ENABLED { get { return BYTES.Length > 0; } }

        public char ES
        {
            get
            {
                return Convert.ToChar(BYTES[0]);
            }
            set
            {
                // Convert.ToByte throws OverflowException for characters above 255, and the write
                // fails when the record holds no bytes.
                BYTES[0] = Convert.ToByte(value);
            }
        }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeEs NewBarcodeEs = (Mx5SettingBarcodeEs)NewSetting;
            if (!NewBarcodeEs.BYTES.SequenceEqual(BYTES))
            {
                BYTES = NewBarcodeEs.BYTES;
                return NewBarcodeEs;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
