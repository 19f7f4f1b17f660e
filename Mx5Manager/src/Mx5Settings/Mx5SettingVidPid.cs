/*
 * Holds a USB vendor/product id pair as one 32-bit value mirrored in BYTES through BitConverter,
 * so the stored byte order follows the machine's endianness. It can be built from a raw value with
 * its own key or decoded from a profile. Every write to the value also rewrites BYTES, which keeps
 * the two in step.
 */
using System;
using System.Text;

using DraveDor.Mx5Profile;
using Mx5Manager.Mx5DeviceManagment;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingVidPid : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x4100;
        public const UInt16 SETTING_NO = 0;

        private UInt32 VidPid;

        public Mx5SettingVidPid(UInt32 VidPid)
            : base(new Mx5SettingKey(SETTING_ID, SETTING_NO)) {
            this.VidPid = VidPid;
            this.BYTES = BitConverter.GetBytes(this.VidPid);

            NAME = "VID/PID";
        }

        public Mx5SettingVidPid(Mx5BL3Profile Profile)
            : base(Profile) {
            // Needs at least four bytes, or BitConverter throws.
            VidPid = BitConverter.ToUInt32(BYTES, 0);

            NAME = "VID/PID";
        }

        public UInt32 VIDPID {
            set {
                VidPid = value;
                BYTES = BitConverter.GetBytes(VidPid);
            }

            get {
                return VidPid;
            }
        }

        /// <summary>
        /// Takes the low 16 bits as four uppercase hex digits; 0x0801ABCD gives "ABCD".
        /// </summary>
        public String PRODUCTID {
            get {
                return (VIDPID & 0xFFFF).ToString("X4");
            }
        }

        public override Mx5BL3Profile GetProfile() {
            Mx5BL3Profile profile = new Mx5BL3Profile(new DraveDor.Mx5Profile.Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return profile;
        }

        /// <summary>
        /// Returns the new setting when the value differs and null when it is equal.
        /// </summary>
        public override Mx5Setting Update(Mx5Setting NewSetting) {
            Mx5SettingVidPid setting = (Mx5SettingVidPid)NewSetting;

            if (VIDPID != setting.VIDPID) {
                VidPid = setting.VIDPID;
                this.BYTES = BitConverter.GetBytes(setting.VIDPID);
                return setting;
            }
            return null;
        }

        public override void Refresh() {
            
        }
    }
}
