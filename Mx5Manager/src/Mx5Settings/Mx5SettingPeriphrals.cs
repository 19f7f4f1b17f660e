/*
 * Keeps a working copy of the peripheral control byte. The constructor loads byte 0 of the payload
 * into ctrl, and each ENABLED property tests, sets or clears one bit of that copy. Refresh stores
 * ctrl back into byte 0, and GetProfile then packs BYTES under SETTING_ID into a TLV with tag
 * 0x24. Update compares byte 0 of both payloads rather than ctrl, so an unrefreshed edit neither
 * counts as a change nor survives an adopted update.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// Peripheral control byte. Bit 0 is LED, bit 1 beep, bit 2 button, bit 3 sensor, bit 4 cable
    /// and bit 5 extended beep.
    /// </summary>
    [Serializable]
    public class Mx5SettingPeriphrals : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5001;
        public const ushort SETTING_NO = 0;

        /// <summary>
        /// Working copy of byte 0. Setters change only this until Refresh stores it back.
        /// </summary>
        byte ctrl;

        public Mx5SettingPeriphrals(Mx5BL3Profile Profile)
            :base(Profile)
        {
            // Throws when the payload is empty, so the profile must carry at least one byte.
            this.ctrl = this.BYTES[0];
            this.NAME = "Periphrals";
        }



        public bool LED_ENABLED
        {
            get
            {
                // Example: ctrl 0x23 has LED, beep and extended beep enabled, with the button,
                // sensor and cable bits clear.
                return ((ctrl & (byte)0x01) != 0x00);
            }
            set
            {
                if (value)
                {
                    ctrl = (byte)(ctrl | (byte)0x01);
                }
                else
                {
                    // Masking with 0xFE clears bit 0 alone; for example, ctrl 0x23 becomes 0x22.
                    ctrl = (byte)(ctrl & (byte)0xFE);
                }
            }
        }

        public bool BEEP_ENABLED
        {
            get
            {
                return ((ctrl & (byte)0x02) != 0x00);
            }
            set
            {
                if (value)
                {
                    // ORing sets bit 1 and keeps the rest; for example, ctrl 0x21 becomes 0x23.
                    ctrl = (byte)(ctrl | (byte)0x02);
                }
                else
                {
                    ctrl = (byte)(ctrl & (byte)0xFD);
                }
            }
        }


        public bool EXTENDEDBEEP_ENABLED
        {
            get
            {
                return ((ctrl & (byte)0x20) != 0x00);
            }
            set
            {
                if (value)
                {
                    ctrl = (byte)(ctrl | (byte)0x20);
                }
                else
                {
                    // 0xDF clears only bit 5; for example, ctrl 0x23 becomes 0x03, leaving LED and
                    // beep on.
                    ctrl = (byte)(ctrl & (byte)0xDF);
                }
            }
        }

        public bool BUTTON_ENABLED
        {
            get
            {
                return ((ctrl & (byte)0x04) != 0x00);
            }
            set
            {
                if (value)
                {
                    ctrl = (byte)(ctrl | (byte)0x04);
                }
                else
                {
                    ctrl = (byte)(ctrl & (byte)0xFB);
                }
            }
        }
        public bool SENSOR_ENABLED
        {
            get
            {
                return ((ctrl & (byte)0x08) != 0x00);
            }
            set
            {
                if (value)
                {
                    ctrl = (byte)(ctrl | (byte)0x08);
                }
                else
                {
                    ctrl = (byte)(ctrl & (byte)0xF7);
                }
            }
        }
        public bool CABLE_ENABLED
        {
            get
            {
                return ((ctrl & (byte)0x10) != 0x00);
            }
            set
            {
                if (value)
                {
                    ctrl = (byte)(ctrl | (byte)0x10);
                }
                else
                {
                    ctrl = (byte)(ctrl & (byte)0xEF);
                }
            }
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID),new Mx5TLV(0x24,(byte)BYTES.Length,BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            // The cast throws InvalidCastException when a different setting type is passed.
            Mx5SettingPeriphrals newSetting = (Mx5SettingPeriphrals)NewSetting;

            // Only byte 0 is compared; any bytes after it are not checked.
            if (newSetting.BYTES[0] != this.BYTES[0])
            {
                this.BYTES = newSetting.BYTES;
                // Reloads the working copy from the adopted bytes, dropping any property edits not
                // yet stored by Refresh.
                this.ctrl = this.BYTES[0];
                return newSetting;
            }
            else
            {
                // A null result tells the caller that byte 0 is unchanged.
                return null;
            }
        }

        /// <summary>
        /// Must run before GetProfile, or changes made through the properties are not sent.
        /// </summary>
        public override void Refresh()
        {
            BYTES[0] = ctrl;
        }
    }
}
