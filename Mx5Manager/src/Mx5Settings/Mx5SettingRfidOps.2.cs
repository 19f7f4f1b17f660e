/*
 * Keeps an ordered list of RFID data operations, one byte each, as the setting's payload.
 * Mx5SettingRfidOp packs a command code in the low nibble and a parameter in the high nibble. Add
 * appends that byte to BYTES and Clear empties it, so BYTES is always current and Refresh has
 * nothing to do.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingRfidOp
    {
        private Byte op;

        public Mx5SettingRfidOp(Byte op)
        {
            this.op = op;
        }

        public Mx5SettingRfidOp(Int32 cmd, Int32 param)
        {
            // For cmd 4 and param 2 this gives (2 << 4) | 4 = 0x24; cmd is not masked, so values
            // above 15 spill into the parameter nibble.
            this.op = (Byte)((param << 4) | cmd);
        }

        public Byte OP
        {
            get
            {
                return (Byte)(op & 0x0F);
            }
        }

        public String NAME
        {
            get
            {
                // Codes 2 and 4 share a name, as do 3 and 5; ToString tells them apart by
                // reporting bits or bytes.
                switch (OP)
                {
                    case 0x00: return "Reverse by Byte";
                    case 0x01: return "Reverse by Bit";
                    case 0x02: return "Left Shift";
                    case 0x03: return "Right Shift";
                    case 0x04: return "Left Shift";
                    case 0x05: return "Right Shift";
                    default: return "UNKNOWN";
                }
            }
        }

        public Byte PARAM
        {
            get
            {
                return (Byte)(op >> 4);
            }
            set
            {
                // Clearing the high nibble first keeps the command; value is shifted into the top
                // four bits, so only 0 to 15 survive the Byte cast.
                op &= 0x0F;
                op |= (Byte)(value << 4);
            }
        }

        public override String ToString()
        {
            switch (OP)
            {
                case 0x04:
                case 0x05:
                    // For op 0x24 this gives "Left Shift 2 Byte(s)".
                    return NAME + " " + PARAM + " Byte(s)";
                case 0x02:
                case 0x03:
                    return NAME + " " + PARAM + " Bit(s)";
                default:
                    return NAME;
            }
        }

        public Byte GetByte()
        {
            return op;
        }
    }

    [Serializable]
    public class Mx5SettingRfidOps : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x5300;
        public const UInt16 SETTING_NO = 0x0000;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        public Mx5SettingRfidOps(Mx5BL3Profile Profile)
            : base(Profile)
        {
            NAME = "RFID OPS";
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
            Mx5SettingRfidOps rfid = (Mx5SettingRfidOps)NewSetting;
            // Unlike the dump setting, an empty incoming list counts as a change, so clearing
            // every operation is adopted.
            if (!rfid.BYTES.SequenceEqual(BYTES))
            {
                BYTES = rfid.BYTES;
                return rfid;
            }

            return null;
        }

        public override void Refresh()
        {
        }

        public void Add(Mx5SettingRfidOp op)
        {
            // Arrays are fixed-size, so each append allocates a copy one byte longer and replaces
            // BYTES with it.
            Byte[] new_bytes = new Byte[BYTES.Length + 1];
            Array.Copy(BYTES, new_bytes, BYTES.Length);
            new_bytes[BYTES.Length] = op.GetByte();
            BYTES = new_bytes;
        }

        public void Clear()
        {
            BYTES = new Byte[0];
        }
    }
}
