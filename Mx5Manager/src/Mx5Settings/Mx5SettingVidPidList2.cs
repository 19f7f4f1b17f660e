/*
 * Exposes VID/PID list 2 as 32-bit values decoded once from the profile bytes at construction;
 * VIDPIDS is null when the profile carried none. GetProfile writes BYTES back as received. Update
 * only casts its argument, which throws InvalidCastException for another setting type, and always
 * returns null, so a comparison never lists this setting among changes.
 */
using System;
using System.Collections.Generic;

using DraveDor.Mx5Profile;
using Mx5Manager.Mx5DeviceManagment;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingVidPidList2 : Mx5Setting
    {
        public const ushort SETTING_ID = 0x4004;
        public const ushort SETTING_NO = 0;

        private Mx5VidPidList VidPids;

        public Mx5SettingVidPidList2(Mx5BL3Profile Profile)
            : base(Profile) {
            VidPids = new Mx5VidPidList(BYTES);

            NAME = "VID/PID List 2";
        }

        public List<UInt32> VIDPIDS {
            get {
                return VidPids.VIDPIDS;
            }
        }

        public override Mx5BL3Profile GetProfile() {
            Mx5BL3Profile profile = new Mx5BL3Profile(new DraveDor.Mx5Profile.Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return profile;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting) {
            Mx5SettingVidPidList2 setting = (Mx5SettingVidPidList2)NewSetting;

            return null;
        }

        public override void Refresh() {
        }
    }
}
