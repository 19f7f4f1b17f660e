/*
 * Represents RFID-LF card data operations as single bytes and keeps an ordered list of them as the
 * setting value. Each op byte packs a command in the low nibble and a parameter in the high
 * nibble. Mx5SettingEmOps.Add appends such a byte to BYTES and Clear empties it. The list is
 * compared and sent as raw bytes, with no per-op decoding inside the setting.
 */
using System;
using DraveDor.Mx5Profile;
using System.Linq;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// RFID-LF card data op command 3.5.2.4
    /// </summary>
    [Serializable]
    public class Mx5SettingEmOp
    {
        byte op;
        public Mx5SettingEmOp(byte op)
        {
            this.op = op;
        }
        public Mx5SettingEmOp(int cmd, int param)
        {
            // Example: cmd 2 and param 3 give 0x32. cmd is OR'd unmasked, and the byte cast drops
            // bits above the eighth, so a param above 15 loses its high bits.
            this.op = unchecked((byte)((param << 4) | cmd));
        }
        /// <summary>
        /// OP name
        /// </summary>
        public byte OP
        {
            get {
                // Only the low nibble is kept, so OP ranges from 0 to 15, and values 6 to 15 name
                // as UNKNOWN.
                return Convert.ToByte(this.op & 0x0F);
            }
        }
        public string NAME
        {
            get
            {
                switch (this.OP)
                {
                    case 0:
                        return "Reverse by Byte";
                    case 1:
                        return "Reverse by Bit";
                    case 2:
                        return "Left Shift";
                    case 3:
                        return "Right Shift";
                    case 4:
                        return "Left Shift";
                    case 5:
                        return "Right Shift";
                    default:
                        return "UNKNOWN";
                }
            }
        }
        /// <summary>
        /// PARAM
        /// </summary>
        public byte PARAM
        {
            get
            {
                return Convert.ToByte(this.op >> 4);
            }
            set
            {
                // Clearing the high nibble first keeps the command: with op 0x32, setting 5 gives
                // 0x52.
                this.op &= 0x0F;     
                this.op |= unchecked((byte)(value << 4));
            }
        }
        public override string ToString()
        {
            // Commands 2 and 3 share names with 4 and 5, and the unit suffix is what tells them
            // apart. For example, 0x32 prints as Left Shift 3 Bit(s) and 0x34 as Left Shift 3
            // Byte(s).
            if ((this.OP == 2) || (this.OP == 3))
                return NAME + " " + PARAM.ToString() + " Bit(s)";
            else if ((this.OP == 4) || (this.OP == 5))
                return NAME + " " + PARAM.ToString() + " Byte(s)";

            return NAME;
        }
        /// <summary>
        /// Get this command byte
        /// </summary>
        /// <returns></returns>
        public byte GetByte()
        {
            return this.op;
        }
    }

    #region Setting Emops 3.5.2.4
    /// <summary>
    /// RFID-LF (14BE0) 3.5.2.4
    /// </summary>
    [Serializable]
    public class Mx5SettingEmOps : Mx5Setting
    {
        /// <summary>
        /// Setting ID
        /// </summary>
        public const UInt16 SETTING_ID = 21264;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        public Mx5SettingEmOps(Mx5BL3Profile Profile)
            : base(Profile)
        {
            this.NAME = "RFID-LF OPS";
        }
        /// <summary>
        /// Get BL3 Profile 
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(
                   new Mx5BL3ProfileID(Mx5SettingEmOps.SETTING_ID),
                   new Mx5TLV(36, Convert.ToByte(this.BYTES.Length), this.BYTES));
        }
        /// <summary>
        /// Update value
        /// </summary>
        /// <param name="NewSetting">New Setting</param>
        /// <returns>Setting should be uploaded</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingEmOps setting = (Mx5SettingEmOps)NewSetting;
            // Any change in the count or order of ops counts as a difference.
            if (!setting.BYTES.SequenceEqual(this.BYTES))
            {
                this.BYTES = setting.BYTES;
                return setting;
            }

            return null;
        }
        public override void Refresh()
        {
        }
        /// <summary>
        /// Add on OP on the list
        /// </summary>
        /// <param name="op"></param>
        public void Add(Mx5SettingEmOp op)
        {
            // Add copies into an array one byte longer, so each call costs the current length. The
            // order of calls is the order of ops in BYTES.
            byte[] ops = new byte[this.BYTES.Length + 1];

            Array.Copy(this.BYTES, ops, this.BYTES.Length);
            ops[this.BYTES.Length] = op.GetByte();

            this.BYTES = ops;
        }
        /// <summary>
        /// Clear all OP
        /// </summary>
        public void Clear()
        {
            // This uses an empty array, not null, so later Add and Length calls keep working.
            this.BYTES = new byte[0];
        }
    }
    #endregion
}
