/*
 * Keeps the RFID operation setting as a raw byte sequence, one byte per operation, and wraps it in
 * a profile TLV for writing. Add appends an operation's byte after the existing ones and Clear
 * empties the sequence. Update adopts another setting's bytes only when they differ.
 */
using System;
using System.Linq;

using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingRfidOps : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5300;
        public const ushort SETTING_NO = 0;
        public Mx5SettingRfidOps(Mx5BL3Profile Profile)
            : base(Profile) {
            NAME = "RFID OPS";
        }
        public override Mx5BL3Profile GetProfile() {
            Mx5BL3Profile profile = new Mx5BL3Profile(new DraveDor.Mx5Profile.Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return profile;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting) {
            Mx5SettingRfidOps setting = (Mx5SettingRfidOps)NewSetting;

            // The comparison is byte by byte: returning the new setting marks a change for
            // CompareSettings, and null means the two are identical.
            if (!setting.BYTES.SequenceEqual(BYTES)) {
                BYTES = setting.BYTES;
                return setting;
            }
            return null;
        }
        public override void Refresh() {
        }
        public void Add(Mx5SettingRfidOp op) {
            byte[] newBYTES = new byte[BYTES.Length + 1];

            Array.Copy(BYTES, newBYTES, BYTES.Length);

            newBYTES[BYTES.Length] = op.GetByte();

            BYTES = newBYTES;
        }
        public void Clear() {
            BYTES = new byte[0];
        }
    }
}
