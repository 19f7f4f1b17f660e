/*
 * Holds the one-byte barcode format record and packs it into a profile entry under ID 0x5420 with
 * TLV tag 0x24. Update compares only the first byte of the incoming record and adopts its bytes
 * when that byte differs. It returns the new record as the change, or null when nothing changed.
 */
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeFormat : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5420;
        public const ushort SETTING_NO = 0x0000;

        private byte format=0x00;

        public Mx5SettingBarcodeFormat(Mx5BL3Profile Profile) : base(Profile)
        {
            NAME = "BARCODE format";
            if (BYTES != null && BYTES.Length > 0)
                format = BYTES[0];
        }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeFormat NewBarcodeFormat = (Mx5SettingBarcodeFormat)NewSetting;
            //assume only one byte
            if(NewBarcodeFormat.BYTES.Length>0 && NewBarcodeFormat.BYTES[0] != BYTES[0])
            {
                BYTES = NewBarcodeFormat.BYTES;
                format = BYTES[0];
                return NewBarcodeFormat;
            }
            return null;
        }

        /// <summary>
        /// Writes the private format byte into the first byte, so BYTES must hold at least one
        /// byte.
        /// </summary>
        public override void Refresh()
        {
            BYTES[0] = format;
        }
    }
}
