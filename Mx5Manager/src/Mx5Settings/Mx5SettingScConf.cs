/*
 * Keeps the smart-card configuration as opaque bytes that go into a profile unchanged. Update
 * always adopts the new setting's bytes yet returns null, so CompareSettings never reports this
 * setting as changed. Refresh has no decoded state to repack.
 */
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingScConf : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5500;
        public const ushort SETTING_NO = 0;
        public Mx5SettingScConf(Mx5BL3Profile Profile)
            : base(Profile) {
            NAME = "SC Config";
        }
        public override Mx5BL3Profile GetProfile() {
            Mx5BL3Profile profile = new Mx5BL3Profile(new DraveDor.Mx5Profile.Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return profile;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting) {
            BYTES = NewSetting.BYTES;
            return null;
        }
        public override void Refresh() {
        }
    }
}
