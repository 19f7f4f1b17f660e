/*
 * Holds one three-byte register entry of a barcode configuration. It has a 16-bit register number,
 * a value byte, a display name looked up from the register number, and an enable flag derived from
 * the value.
 */
using System;
using System.Text;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeRegVal
    {
        private UInt16 Reg;
        private byte Val;
        private bool Enable;
        private string Name;

        /// <summary>
        /// Reads bytes offset to offset+2, so the array needs three bytes from offset. On a
        /// little-endian machine, 6D 00 01 gives register 0x006D, named Code 128, with value 1 and
        /// ENABLE true.
        /// </summary>
        public Mx5SettingBarcodeRegVal(byte[] bytes, int offset)
        {
            Reg = BitConverter.ToUInt16(bytes, offset);
            Val = bytes[offset+2];
            Name = GetName(Reg);
            // Enable is derived only in the constructors: later changes to VAL do not update
            // ENABLE, and BYTES carries VAL, not ENABLE.
            Enable = (Val == 0 ? false : true);
        }
        public Mx5SettingBarcodeRegVal(UInt16 Reg, byte Val)
        {
            this.Reg = Reg;
            this.Val = Val;
            Name = GetName(Reg);
            Enable = (Val == 0 ? false : true);
        }

        /// <summary>
        /// Uses the given name instead of the table lookup.
        /// </summary>
        public Mx5SettingBarcodeRegVal(UInt16 Reg, byte Val, string Name)
        {
            this.Reg = Reg;
            this.Val = Val;
            this.Name = Name;
            Enable = (Val == 0 ? false : true);
        }

        public UInt16 REG
        {
            get { return this.Reg; }
        }

        public byte VAL
        {
            get { return this.Val; }
            set { this.Val = value; }
        }

        public string NAME
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        public bool ENABLE
        {
            get { return this.Enable; }
            set { Enable = value; }
        }

        /// <summary>
        /// Always three bytes: the register in machine byte order followed by the value, the same
        /// layout the offset constructor reads.
        /// </summary>
        public byte[] BYTES
        {
            get
            {
                byte[] Bytes = new byte[3];
                Array.Copy(BitConverter.GetBytes(Reg), Bytes, 2);
                Bytes[2] = Val;

                return Bytes;
            }
        }

        /// <summary>
        /// Maps a register number to its display name; any number not in the table, such as 0x0001,
        /// gives UNKNOWN.
        /// </summary>
        public static string GetName(UInt16 Reg)
        {
            switch (Reg)
            {
                /* Format: Reg_hex  Reg_decimal    Name        */
                case 0x000A: /* 10 */   return "NEC 2 of 5";
                case 0x000B: /* 11 */   return "Matrix 2 of 5";
                case 0x000C: /* 12 */   return "Telepen";
                case 0x0019: /* 25 */   return "Data Matrix";
                case 0x001A: /* 26 */   return "Straight 2 of 5";
                case 0x0029: /* 41 */   return "PDF 417";
                case 0x002b: /* 43 */   return "QR Code";
                case 0x0047: /* 71 */   return "Maxicode";
                case 0x0049: /* 73 */   return "Code 39 ASCII";
                case 0x004F: /* 79 */   return "MSI Plessey"; 
                case 0x0050: /* 80 */   return "Aztec";
                case 0x006A: /* 106 */  return "UPC/EAN/JAN";
                case 0x006B: /* 107 */  return "Code 39";
                case 0x006C: /* 108 */  return "Code 93";
                case 0x006D: /* 109 */  return "Code 128";
                case 0x006e: /* 110 */  return "Interleaved 2 of 5";
                case 0x006F: /* 111 */  return "Codabar";
                case 0x004C: /* 76 */   return "GS1 DataBar";
                case 0x0085: /* 133 */  return "Trioptik Code";
                case 0x00CF: /* 207 */  return "Macro PDF 417";
                case 0x00D1: /* 209 */  return "AGC Mode";
                case 0x00A8: /* 168 */  return "Bypass Exposure";
                case 0x00A9: /* 169 */  return "Bypass Gain";
                case 0x00F7: /* 247 */  return "Code 11";
                case 0x00F8: /* 248 */  return "Pharmacode";

                default: return "UNKNOWN";
            }
        }
    }
}
