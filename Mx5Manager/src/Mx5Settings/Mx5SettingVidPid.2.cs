/*
 * Holds a 32-bit VID/PID value alongside its four-byte encoding in BYTES. It can be built from a
 * bare value or from a stored profile. Every write through the VIDPID setter or Update re-encodes
 * BYTES at once, which is why Refresh is empty.
 */
using System;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingVidPid : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x4100;
        public const UInt16 SETTING_NO = 0x0000;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        private UInt32 VidPid;

        public Mx5SettingVidPid(UInt32 VidPid)
            : base(new Mx5SettingKey(SETTING_ID, SETTING_NO))
        {
            this.VidPid = VidPid;
            // BitConverter uses the machine's byte order, as does the decoding constructor, so the
            // two round-trip on the same machine.
            BYTES = BitConverter.GetBytes(this.VidPid);

            NAME = "VID/PID";
        }

        public Mx5SettingVidPid(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // The payload needs at least four bytes; fewer make ToUInt32 throw.
            this.VidPid = BitConverter.ToUInt32(BYTES, 0);

            NAME = "VID/PID";
        }

        public UInt32 VIDPID
        {
            get
            {
                return this.VidPid;
            }

            set
            {
                this.VidPid = value;
                BYTES = BitConverter.GetBytes(VidPid);
            }
        }

        public String PRODUCTID
        {
            get
            {
                // Gives the low 16 bits as four hex digits: 0x12345678 gives "5678".
                return (this.VIDPID & 0xFFFF).ToString("X4");
            }
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile
            (
                new Mx5BL3ProfileID(SETTING_ID),
                new Mx5TLV(0x24, (Byte)BYTES.Length, BYTES)
            );
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingVidPid vidpid = (Mx5SettingVidPid)NewSetting;
            // Compares the decoded values, so only a different number counts as a change.
            if (this.VIDPID != vidpid.VIDPID)
            {
                this.VidPid = vidpid.VIDPID;
                BYTES = BitConverter.GetBytes(vidpid.VIDPID);

                return vidpid;
            }

            return null;
        }

        public override void Refresh()
        {
        }
    }
}
