/*
 * Setting 0x5421 stores a single character in its first raw byte. SS reads and writes BYTES
 * directly, so no Refresh is needed and Refresh does nothing. Update replaces the whole array when
 * length or any byte differs and returns the new setting, otherwise null. ENABLED reports whether
 * any byte exists; SS throws on an empty array.
 */
using System;
using System.Linq;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingBarcodeSs : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x5421;
        public const UInt16 SETTING_NO = 0x00;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        public Mx5SettingBarcodeSs(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "Barcode SS";
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeSs BarcodeSs = (Mx5SettingBarcodeSs)NewSetting;

            if (!BarcodeSs.BYTES.SequenceEqual(BYTES))
            {
                BYTES = BarcodeSs.BYTES;
                return BarcodeSs;
            }

            return null;
        }

        public override void Refresh()
        {

        }

        public Boolean ENABLED
        {
            get { return (BYTES.Length != 0); }
        }

        public Char SS
        {
            // Convert.ToByte(Char) throws OverflowException for characters above 255.
            set { BYTES[0] = Convert.ToByte(value); }
            // Each byte maps directly to the character with the same code, 0-255.
            get { return Convert.ToChar(BYTES[0]); }
        }
    }
}
