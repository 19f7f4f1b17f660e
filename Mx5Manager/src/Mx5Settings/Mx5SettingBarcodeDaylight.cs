/*
 * Wraps the daylight profile, whose first value byte is a control byte with bit 0 as the enable
 * flag.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeDaylight : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x540F;
        public const UInt16 SETTING_NO = 0;
                
        /// <summary>
        /// Copy of the first value byte, taken at construction, which needs a non-empty value, and
        /// again when Update adopts a new value.
        /// ENABLE changes only this copy and Refresh writes it back to BYTES[0]. For example, ctrl
        /// 0x02 becomes 0x03 when enabled and 0x02 again when disabled.
        /// </summary>
        private byte ctrl;

        public Mx5SettingBarcodeDaylight(Mx5BL3Profile Profile) : base(Profile) 
        {
            this.ctrl = BYTES[0];
            this.NAME = "BARCODE Daylight";
        }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile Profile = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)(this.BYTES.Length), this.BYTES));
            return Profile;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeDaylight Clone = (Mx5SettingBarcodeDaylight)NewSetting;

            // Only the first byte is compared, and an empty clone value counts as no change.
            if ((Clone.BYTES.Length > 0) && (Clone.BYTES[0] != BYTES[0]))
            {
                this.BYTES = (byte[])Clone.BYTES.Clone();
                this.ctrl = this.BYTES[0];
                return Clone;
            }
            return null;
        }

        public override void Refresh()
        {
            this.BYTES[0] = ctrl;
        }

        public bool ENABLE
        {
            get 
            { 
                return ((ctrl & 0x01) == 0x00 ? false : true); 
            }
            set 
            {
                if (value)
                    ctrl |= 0x01;
                else
                    ctrl &= 0xFE;
            }
        }
    }
}
