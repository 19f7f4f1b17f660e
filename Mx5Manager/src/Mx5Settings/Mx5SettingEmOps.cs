/*
 * Models the RFID-LF operations record, ID 0x5300, as a sequence of one-byte operations kept in
 * BYTES in the order they were added. Each operation packs a command in its low four bits and a
 * parameter in its high four bits. Add appends one operation, Clear empties the record, and Update
 * adopts the incoming bytes when the sequences differ.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingEmOp
    {
        private byte op=0x00;

        public Mx5SettingEmOp(byte op)
        {
            this.op = op;
        }

        /// <summary>
        /// cmd and param must each be 0 to 15: cmd 2 with param 3 gives 0x32, shown as Left Shift 3
        /// Bit(s). Larger values spill into or past the other nibble.
        /// </summary>
        public Mx5SettingEmOp(int cmd, int param)
        {
            op = (byte)((param << 4) | (cmd));
        }

        public byte OP { get { return (byte)(op & 0x0F); } }

        public string NAME
        {
            get
            {
                switch(OP)
                {
                    case 0x00: return "Reverse by Byte";
                    case 0x01: return "Reverse by Bit";
                    // Commands 2 and 3 shift by bits, while 4 and 5 shift by bytes; ToString
                    // supplies the unit that tells them apart.
                    case 0x02: return "Left Shift";
                    case 0x03: return "Right Shift";
                    case 0x04: return "Left Shift";
                    case 0x05: return "Right Shift";
                    default: return "UNKNOWN";
                }
            }
        }

        public byte PARAM
        {
            get { return (byte)(op >> 4);}
            set
            {
                // Clears the old parameter before ORing in the new one; the byte cast keeps only
                // the low four bits of value.
                op &= 0x0F;
                op |= (byte)(value << 4);
            }
        }

        public override string ToString()
        {
            switch (OP)
            {
                case 0x02:
                case 0x03: return this.NAME + " " + this.PARAM + " Bit(s)";
                case 0x04:
                case 0x05: return this.NAME + " " + this.PARAM + " Byte(s)";
            }
            return this.NAME;
        }

        public byte GetByte()
        {
            return op;
        }
    }
    public class Mx5SettingEmOps: Mx5Setting
    {
        public const ushort SETTING_ID = 0x5300;
        public const ushort SETTING_NO = 0x0000;

        public Mx5SettingEmOps(Mx5BL3Profile Profile) : base(Profile)
        {
            NAME = "RFID-LF OPS";
        }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return ret;
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingEmOps NewEmOps = (Mx5SettingEmOps)NewSetting;
            if (!NewEmOps.BYTES.SequenceEqual(BYTES))
            {
                BYTES = NewEmOps.BYTES;
                return NewEmOps;
            }
            return null;
        }

        public override void Refresh()
        {
        }

        public void Add(Mx5SettingEmOp op)
        {
            byte[] NewBytes = new byte[BYTES.Length + 1];
            Array.Copy(BYTES, NewBytes, BYTES.Length);
            NewBytes[BYTES.Length] = op.GetByte();
            BYTES = NewBytes;
        }

        public void Clear()
        {
            BYTES = new byte[0];
        }
    }
}
