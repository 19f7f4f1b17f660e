/*
 * Splits the firmware info record, ID 0x4F01, into a twelve-byte hardware ID and a 32-bit UID at
 * offset 12, so the record needs sixteen bytes. Refresh writes both back into those same slots.
 * Update compares the full byte sequences and adopts the incoming bytes when they differ.
 */
using System;
using System.Linq;
using System.Text;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingFlasherFwInfo: Mx5Setting
    {
        public const ushort SETTING_ID = 0x4F01;
        public const ushort SETTING_NO = 0x0000;

        private byte[] hwid;
        private uint uid;

        public Mx5SettingFlasherFwInfo(Mx5BL3Profile Profile)
            : base(Profile)
        {
            hwid = new byte[12];
            Array.Copy(BYTES, hwid, 12);
            // Read in the machine's byte order by BitConverter.
            uid = BitConverter.ToUInt32(BYTES, 12);
            NAME = "FLASHER F/W INFO";
        }

        public uint UID { get { return uid; } }
        /// <summary>
        /// Returns the internal array, so edits to it reach BYTES at the next Refresh.
        /// </summary>
        public byte[] HWID { get { return hwid; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingFlasherFwInfo NewInfo = (Mx5SettingFlasherFwInfo)NewSetting;
            if (!NewInfo.BYTES.SequenceEqual(BYTES))
            {
                BYTES = (byte[])NewInfo.BYTES.Clone();
                Array.Copy(BYTES, hwid, 12);
                uid = BitConverter.ToUInt32(BYTES, 12);
                return NewInfo;
            }
            return null;
        }

        public override void Refresh()
        {
            Array.Copy(hwid, 0, BYTES, 0, 12);
            byte[] src = BitConverter.GetBytes(uid);
            Array.Copy(src, 0, BYTES, 12, 4);
        }
    }
}
