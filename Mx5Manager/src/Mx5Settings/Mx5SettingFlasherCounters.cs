/*
 * Reads the flasher counter record, ID 0x4F00, as three 32-bit counts at offsets 0, 4 and 8 in the
 * machine's byte order, so the record needs twelve bytes. Only the first count is exposed, as
 * COUNTS. Refresh writes all three counts back into their slots before the record is packed.
 */
using System;
using System.Text;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingFlasherCounters: Mx5Setting
    {
        public const ushort SETTING_ID = 0x4F00;
        public const ushort SETTING_NO = 0x0000;

        private uint MaxCount;
        private uint UsedCount;
        private uint FailCount;

        public Mx5SettingFlasherCounters(Mx5BL3Profile Profile)
            : base(Profile)
        {
            MaxCount = BitConverter.ToUInt32(BYTES, 0);
            UsedCount = BitConverter.ToUInt32(BYTES, 4);
            FailCount = BitConverter.ToUInt32(BYTES, 8);
            NAME = "FLASHER COUNTERS";
        }

        public uint COUNTS { get { return MaxCount; } set { MaxCount = value; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingFlasherCounters NewCounters = (Mx5SettingFlasherCounters)NewSetting;
            // Only the first count decides; differences in the other two counts are not reported
            // as a change.
            if (COUNTS != NewCounters.COUNTS)
            {
                BYTES = NewSetting.BYTES;
                MaxCount = NewCounters.MaxCount;
                UsedCount = NewCounters.UsedCount;
                FailCount = NewCounters.FailCount;
                return NewCounters;
            }
            return null;
        }

        public override void Refresh()
        {
            byte[] src;
            // Each count becomes four bytes, and the slots must match the offsets the constructor
            // read from.
            src = BitConverter.GetBytes(MaxCount);
            Array.Copy(src, 0, BYTES, 0, 4);
            src = BitConverter.GetBytes(UsedCount);
            Array.Copy(src, 0, BYTES, 4, 4);
            src = BitConverter.GetBytes(FailCount);
            Array.Copy(src, 0, BYTES, 8, 4);
        }
    }
}
