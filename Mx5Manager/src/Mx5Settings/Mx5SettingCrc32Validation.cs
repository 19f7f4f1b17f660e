/*
 * Reads a validation record, ID 0x3203, as three 32-bit values at offsets 0, 4 and 8 in the
 * machine's byte order: address, size and CRC-32. The record therefore needs at least twelve
 * bytes. Update reports a change when any of the three values differs.
 */
using System;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingCrc32Validation : Mx5Setting
    {
        public const ushort SETTING_ID = 0x3203;
        public const ushort SETTING_NO = 0x0000;

        private uint Address;
        private uint Size;
        private uint Crc32;

        public Mx5SettingCrc32Validation(Mx5BL3Profile Profile)
            : base(Profile)
        {
            Address = BitConverter.ToUInt32(BYTES, 0);
            Size = BitConverter.ToUInt32(BYTES, 4);
            Crc32 = BitConverter.ToUInt32(BYTES, 8);
            NAME = "CRC32";
        }

        public uint ADDRESS { get { return Address; } }
        public uint SIZE { get { return Size; } }
        public uint CRC32 { get { return Crc32; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingCrc32Validation NewCrc32 = (Mx5SettingCrc32Validation)NewSetting;
            if (ADDRESS != NewCrc32.ADDRESS || SIZE != NewCrc32.SIZE || CRC32 != NewCrc32.CRC32)
            {
                // The stored bytes and parsed fields are left untouched here; the caller receives
                // the new record as the change.
                return NewCrc32;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
