/*
 * Exposes the application BL3ID as the first four bytes of the record, read with BitConverter in
 * the machine's byte order, and derives a version string from it. Update compares the two numeric
 * IDs rather than raw bytes, so bytes past the fourth are ignored.
 */
using System;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBl3Id : Mx5Setting
    {
        public const ushort SETTING_ID = 0x3000;
        public const ushort SETTING_NO = 0x0000;

        public Mx5SettingBl3Id(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "App BL3ID";
        }

        public uint BL3ID { get { return BitConverter.ToUInt32(BYTES, 0); } }
        public string VERSION { get { return DraveDor.Mx5UID.GetVersion(this.BL3ID); } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBl3Id NewBl3Id = (Mx5SettingBl3Id)NewSetting;
            if (this.BL3ID != NewBl3Id.BL3ID)
            {
                // Rebuilds the record as exactly four bytes from the new ID, dropping any extra
                // bytes the new record carried.
                BYTES = BitConverter.GetBytes(NewBl3Id.BL3ID);
                return NewBl3Id;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
