/*
 * Describes reader functions as two-byte function/attribute records laid out like the interface
 * records. Each entry decodes its attribute bits, guards changes to its enabled state and carries
 * a display name chosen from the function code. A list of entries can be packed back into one byte
 * array.
 */
using DraveDor;
using DraveDor.Mx5Profile;
using System;
using System.Collections.Generic;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5Fn
    {
        public const byte POSH = 0x01;
        public const byte MSR  = 0x02;
        public const byte BARCODE = 0x03;
        public const byte SCCCID = 0x04;
        public const byte R4UID = 0x05;
        public const byte SAM = 0x06;
        public const byte EMUID = 0x07;
        public const byte SLE = 0x08;
        public const byte RFCCID = 0x09;
        public const byte M2UID = 0x0A;
        public const byte M2RW = 0x0B;
        public const byte IMAGER = 0x0C;
        public const byte RAM = 0x0D;
        public const byte IBUTTON = 0x0E;
        public const byte RFIDEAS = 0x0F;
		public const byte RFIDEAS_RW = 0x10;

        private byte fn = 0x00;
        private byte attr = 0x00;
        private string name;

        public Mx5Fn(byte fn, byte attr)
        {
            this.fn = fn;
            this.attr = attr;
            this.name = GetName();
        }

        /// <summary>
        /// Entry n of a packed list starts at offset 2n, and both offset and offset + 1 must lie
        /// inside fns.
        /// </summary>
        public Mx5Fn(byte[] fns, int offset) {
            this.fn = fns[offset];
            this.attr = fns[offset + 1];
            this.name = GetName();
        }

        public byte  FN { get { return this.fn; } }
        public byte ATTR { get { return this.attr; } }

        public bool SUPPORT { get { return ((this.attr & 0x80) != 0) ? true : false; } }
        /// <summary>
        /// Read-only means bit 0x02 is cleared: attr 0x81 is read-only, while 0x83 is writable.
        /// </summary>
        public bool READONLY { get { return ((this.attr & 0x02) == 0) ? true : false; } }
        /// <summary>
        /// Writes are ignored unless both bit 0x80 and bit 0x02 are set. Only bit 0x01 changes, so
        /// 0x83 set to false becomes 0x82.
        /// </summary>
        public bool ENABLE { get { return ((this.attr & 0x01) != 0) ?  true: false; } set { if (this.SUPPORT && !this.READONLY) { if (value == true) this.attr |= 0x01; else this.attr &= 0xFE; } } }

        public byte[] BYTES { get { byte[] Bytes = new byte[2]; Bytes[0] = this.fn; Bytes[1] = this.attr; return Bytes; } }

        public static void Enable(Mx5Fn Fn) { Fn.ENABLE = true; }
        public static void Disable(Mx5Fn Fn) { Fn.ENABLE = false; }
                
        public string NAME { get { return this.name; } set { this.name = value; } }

        /// <summary>
        /// Some display names differ from the constant names: MSR shows as MAG, SCCCID as SC, R4UID
        /// as RFID-HF and EMUID as RFID-LF. Unlisted codes give UNKNOWN.
        /// </summary>
        private string GetName()
        {
            switch (this.fn)
            {
                case POSH: return "POSH";
                case MSR: return "MAG";
                case BARCODE: return "BARCODE";
                case SCCCID: return "SC";
                case R4UID: return "RFID-HF";
                case SAM: return "SAM";
                case EMUID: return "RFID-LF";
                case SLE: return "SLE";
                case RFCCID: return "RFCCID";
                case M2UID: return "M2UID";
                case M2RW: return "M2RW";
                case IMAGER: return "IMAGER";
                case RAM: return "RAM";
                case IBUTTON: return "IBUTTON";
                case RFIDEAS: return "RFIDEAS";
                case RFIDEAS_RW: return "RFIDEAS_RW";
                default: return "UNKNOWN";
            }
        }
        /// <summary>
        /// Uses the same packing as the interface list: entries back to back in list order, and
        /// null for a null or empty list.
        /// </summary>
        public static byte[] GetBytes(List<Mx5Fn> fns)
        {
            byte[] bytes = null;
            if (fns != null)
            {
                foreach (Mx5Fn fn in fns)
                {
                    if (bytes == null) bytes = fn.BYTES;
                    else
                    {
                        byte[] Bytes = new byte[bytes.Length + fn.BYTES.Length];
                        Array.Copy(bytes, Bytes, bytes.Length);
                        Array.Copy(fn.BYTES, 0, Bytes, bytes.Length, fn.BYTES.Length);
                        bytes = Bytes;
                    }
                }
            }
            return bytes;
        }
    }
}
