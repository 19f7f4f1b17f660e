/*
 * Identifies a setting by an ID and a number and packs both into one 32-bit value for comparison.
 */
using System;

namespace Mx5Manager.Mx5Settings
{
    public struct Mx5SettingKey
    {
        private UInt16 Id;
        private UInt16 No;
     
        public Mx5SettingKey(UInt16 Id, UInt16 No)
        {
            this.Id = Id;
            this.No = No;
        }

        public UInt16 ID
        {
            get { return this.Id; }
        }

        public UInt16 NO
        {
            get { return this.No; }
            set { this.No = value; }
        }

        public UInt32 UID()
        {
            return UID(this.Id, this.No);
        }

        /// <summary>
        /// Two keys are equal exactly when both parts match, because UID packs them without
        /// overlap.
        /// </summary>
        public bool Equal(Mx5SettingKey Key)
        {
            return Key.UID() == this.UID();
        }

        /// <summary>
        /// ID takes the high 16 bits and No the low 16; for example, Id 0x5400 and No 2 give
        /// 0x54000002.
        /// </summary>
        public static UInt32 UID(UInt16 Id, UInt16 No)
        {
            UInt32 UID = (UInt32)Id << 16;
            UID |= No;
            return UID;
        }
    }
}
