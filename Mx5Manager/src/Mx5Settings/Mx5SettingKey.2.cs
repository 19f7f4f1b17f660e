/*
 * Identifies a setting by a 16-bit id and a 16-bit number. UID packs them into one 32-bit value,
 * id in the high half, and Equal compares those packed values.
 */
using System;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public struct Mx5SettingKey
    {
        private UInt16 Id;
        private UInt16 No;

        public Mx5SettingKey(UInt16 Id, UInt16 No)
        {
            this.Id = Id;
            this.No = No;
        }

        /// <summary>
        /// The number defaults to 0.
        /// </summary>
        public Mx5SettingKey(UInt16 Id) : this(Id, 0) { }

        public UInt16 ID
        {
            get { return Id; }
        }

        public UInt16 NO
        {
            set { No = value; }
            get { return No; }
        }

        public UInt32 UID()
        {
            return Mx5SettingKey.UID(Id, No);
        }

        public Boolean Equal(Mx5SettingKey Key)
        {
            return (Key.UID() == this.UID());
        }

        /// <summary>
        /// Id 0x5400 and No 1 give 0x54000001.
        /// </summary>
        public static UInt32 UID(UInt16 Id, UInt16 No) { return ((UInt32)Id << 16) | No; }
    }
}
