/*
 * Parses a firmware package from a byte array laid out as consecutive fields: a 4-byte UID, three
 * 32-bit CRC values, two 32-bit jump values, a 33-byte certificate, a 4-byte hardware-ID length
 * and those bytes, an 8-byte IV, a 4-byte firmware length and the firmware, and a 4-byte
 * description length and the description. Parsing runs in the constructor and must consume the
 * array exactly, and VALID reports the result. Accessors expose the parts, build profile records
 * from the CRC and jump fields, and compare device IDs against the list of 16-bit hardware IDs.
 */
using System;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5FMD
{
    public class Mx5FmdFile
    {
        /// <summary>
        /// Each reader checks that enough bytes remain from offset before reading. On failure it
        /// returns false with a null or zero output. BitConverter reads multi-byte values in host
        /// byte order.
        /// </summary>
        private class Mx5FmdFileParser
        {
            internal const int UID_LENGTH = 4;
            /// <summary>
            /// Three 4-byte values.
            /// </summary>
            internal const int CRC32_LENGTH = 12;
            /// <summary>
            /// Two 4-byte values.
            /// </summary>
            internal const int JMP_LENGTH = 8;
            internal const int CERT_LENGTH = 33;
            internal const int HWID_SIZE_LENGTH = 4;
            private const int HWID_LENGTH = 0;
            internal const int IV_LENGTH = 8;
            internal const int FW_SIZE_LENGTH = 4;
            private const int FW_LENGTH = 0;
            internal const int DESC_SIZE_LENGTH = 4;
            private const int DESC_LENGTH = 0;

            public static bool GetUid(byte[] fmd, int offset, out UInt32 Uid)
            {
                if (fmd.Length >= (offset + UID_LENGTH))
                {
                    Uid = BitConverter.ToUInt32(fmd, offset);
                    return true;
                }

                Uid = 0;
                return false;
            }

            public static bool GetCrc32(byte[] fmd, int offset, out UInt32[] crc32)
            {
                if (fmd.Length >= (offset + CRC32_LENGTH))
                {
                    crc32 = new UInt32[3];
                    crc32[0] = BitConverter.ToUInt32(fmd, offset);
                    crc32[1] = BitConverter.ToUInt32(fmd, offset + 4);
                    crc32[2] = BitConverter.ToUInt32(fmd, offset + 8);
                    return true;
                }

                crc32 = null;
                return false;
            }

            public static bool GetJmp(byte[] fmd, int offset, out UInt32[] jmp)
            {
                if (fmd.Length >= (offset + JMP_LENGTH))
                {
                    jmp = new UInt32[2];
                    jmp[0] = BitConverter.ToUInt32(fmd, offset);
                    jmp[1] = BitConverter.ToUInt32(fmd, offset + 4);
                    return true;
                }

                jmp = null;
                return false;
            }

            public static bool GetCert(byte[] fmd, int offset, out Mx5FmdFileCertificate certificate)
            {
                if (fmd.Length >= (offset + CERT_LENGTH))
                {
                    byte[] cert = new byte[CERT_LENGTH];
                    Array.Copy(fmd, offset, cert, 0, CERT_LENGTH);
                    certificate = new Mx5FmdFileCertificate(cert);
                    return true;
                }

                certificate = null;
                return false;
            }

            public static bool GetHwidSize(byte[] fmd, int offset, out UInt32 hwid_size)
            {
                if (fmd.Length >= (offset + HWID_SIZE_LENGTH))
                {
                    hwid_size = BitConverter.ToUInt32(fmd, offset);
                    return true;
                }

                hwid_size = 0;
                return false;
            }

            /// <summary>
            /// offset + hwid_size adds an int and a uint, which C# widens to long, so an oversized
            /// length fails the check instead of overflowing.
            /// </summary>
            public static bool GetHwid(byte[] fmd, int offset, UInt32 hwid_size, out byte[] hwid)
            {
                if (fmd.Length >= (offset + hwid_size))
                {
                    hwid = new byte[hwid_size];
                    Array.Copy(fmd, offset, hwid, 0, hwid_size);
                    return true;
                }

                hwid = null;
                return false;
            }

            public static bool GetIv(byte[] fmd, int offset, out byte[] iv)
            {
                if (fmd.Length >= (offset + IV_LENGTH))
                {
                    iv = new byte[IV_LENGTH];
                    Array.Copy(fmd, offset, iv, 0, IV_LENGTH);
                    return true;
                }

                iv = null;
                return false;
            }

            public static bool GetFwSize(byte[] fmd, int offset, out UInt32 fw_size)
            {
                if (fmd.Length >= (offset + FW_SIZE_LENGTH))
                {
                    fw_size = BitConverter.ToUInt32(fmd, offset);
                    return true;
                }

                fw_size = 0;
                return false;
            }

            /// <summary>
            /// As with the hardware IDs, the length comes from the file and the sum is computed as
            /// a long.
            /// </summary>
            public static bool GetFw(byte[] fmd, int offset, UInt32 fw_length, out byte[] fw)
            {
                if (fmd.Length >= (offset + fw_length))
                {
                    fw = new byte[fw_length];
                    Array.Copy(fmd, offset, fw, 0, fw_length);
                    return true;
                }

                fw = null;
                return false;
            }

            public static bool GetDescSize(byte[] fmd, int offset, out UInt32 desc_size)
            {
                if (fmd.Length >= (offset + DESC_SIZE_LENGTH))
                {
                    desc_size = BitConverter.ToUInt32(fmd, offset);
                    return true;
                }

                desc_size = 0;
                return false;
            }

            public static bool GetDesc(byte[] fmd, int offset, UInt32 desc_size, out byte[] desc)
            {
                if (fmd.Length >= (offset + desc_size))
                {
                    desc = new byte[desc_size];
                    Array.Copy(fmd, offset, desc, 0, desc_size);
                    return true;
                }

                desc = null;
                return false;
            }
        }

        private byte[] fmd;
        private bool valid;
        private UInt32 uid;
        private UInt32[] crc32;
        private UInt32[] jmp;
        private Mx5FmdFileCertificate certificate;
        private UInt32 hwid_size;
        private byte[] hwid;
        private byte[] iv;
        private UInt32 fw_size;
        private byte[] fw;
        private UInt32 desc_size;
        private byte[] desc;

        /// <summary>
        /// Parsing runs here. A null array throws a NullReferenceException at the first length
        /// check.
        /// </summary>
        public Mx5FmdFile(byte[] fmd)
        {
            this.fmd = fmd;
            this.valid = Parse(fmd);
        }

        public bool VALID
        {
            get { return valid; }
        }

        /// <summary>
        /// Reads each pair of hardware-ID bytes as a little-endian 16-bit value. For example, bytes
        /// 0x34, 0x12 print as "1234". An odd trailing byte is ignored.
        /// </summary>
        public string GetFileInfo1()
        {
            string HwidInfo = "Supported Hardware ID(s): ";
            for (UInt32 i = 0; i < hwid_size/2; i++)
            {
                UInt16 Hwid = (UInt16)(hwid[i * 2] + (hwid[i * 2 + 1] << 8));
                HwidInfo += Hwid.ToString("X4") + " ";
            }

            return HwidInfo;
        }

        public string GetFileInfo2()
        {
            // The UID is also shown as eight hex digits.
            return "Firmware Ver: " + Mx5UID.GetVersion(uid) +
                   "     Firmware ID: " + uid.ToString("X8");
        }

        public Mx5FmdFileCertificate CERT
        {
            get { return certificate; }
        }

        public byte[] IV
        {
            get { return iv; }
        }

        public UInt32 ADDRESS
        {
            // A constant value, not read from the file.
            get { return 0x08006000; }
        }

        public byte[] DATA
        {
            get { return fw; }
        }

        public byte[] DESC
        {
            get { return desc; }
        }

        /// <summary>
        /// A null ID is rejected, while a non-null ID of any length other than 14 is accepted
        /// outright. For a 14-byte ID, characters 2 to 5 are read as four hex digits and compared
        /// with each stored pair, and this path requires a successful parse.
        /// </summary>
        public bool Support(byte[] id)
        {
            if (id != null)
            {
                if (id.Length == 14)
                {
                    if (hwid != null && VALID == true)
                    {
                        byte[] deviceHwid = ID2ID(id[2], id[3], id[4], id[5]);
                        // The i + 1 < hwid_size bound ensures only complete pairs are compared.
                        for(int i = 0; i + 1 < hwid_size; i+=2)
                        {
                            if (this.hwid[i] == deviceHwid[0] && this.hwid[i+1] == deviceHwid[1])
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only 8-byte IDs can match. Each stored pair is swapped to high byte then low byte and
        /// printed as four uppercase hex digits. A match needs the high byte to be FF and the low
        /// byte's two digits to equal the first two ID characters. Example: the pair 0x20, 0xFF
        /// gives "FF20", which matches an ID starting with "20".
        /// </summary>
        public bool IsDeviceSupported(byte[] id)
        {
            if (id != null && VALID == true)
            {
                byte[] targetHwid = new byte[2];
                if (id.Length == 8)
                {
                    string deviceHwid = System.Text.Encoding.ASCII.GetString(id, 0, 6);
                    for (int i = 0; i < hwid_size / 2; i++)
                    {
                        targetHwid[0] = this.hwid[i * 2 + 1];
                        targetHwid[1] = this.hwid[i * 2 + 0];
                        string _targetHwid = BitConverter.ToString(targetHwid).Replace("-", "");
                        if (_targetHwid.Substring(0, 2) == "FF" &&
                            _targetHwid.Substring(2, 2) == deviceHwid.Substring(0, 2))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Packs the three CRC values back into 12 bytes and wraps them in a TLV with the Crc32
        /// type and a length of 12, under the Crc32 profile ID. If parsing stopped before the CRC
        /// field, crc32 is null and this throws.
        /// </summary>
        public Mx5BL3Profile GetCrc32()
        {
            byte[] buff = new byte[12];
            Array.Copy(BitConverter.GetBytes(crc32[0]), 0, buff, 0, 4);
            Array.Copy(BitConverter.GetBytes(crc32[1]), 0, buff, 4, 4);
            Array.Copy(BitConverter.GetBytes(crc32[2]), 0, buff, 8, 4);
            return new Mx5BL3Profile(
                new Mx5BL3ProfileID((UInt16)Mx5BL3ProfilePidSet.Crc32), 
                new Mx5TLV((byte)Mx5TLVProfileCrc32.Crc32, (byte)buff.Length, buff)
            );
        }

        /// <summary>
        /// Builds the same kind of record from the two jump values, giving an 8-byte TLV under the
        /// Jump profile ID.
        /// </summary>
        public Mx5BL3Profile GetJump()
        {
            byte[] buff = new byte[8];
            Array.Copy(BitConverter.GetBytes(jmp[0]), 0, buff, 0, 4);
            Array.Copy(BitConverter.GetBytes(jmp[1]), 0, buff, 4, 4);
            return new Mx5BL3Profile(
                new Mx5BL3ProfileID((UInt16)Mx5BL3ProfilePidSet.Jump), 
                new Mx5TLV((byte)Mx5TLVProfileJump.Jump, (byte)buff.Length, buff)
            );
        }

        /// <summary>
        /// Each argument is one ASCII hex digit, and the first is the most significant nibble. For
        /// example, '1', '2', 'A', 'f' gives 0x12AF. The value is returned as two bytes in host
        /// order, which is the same order Support compares the stored pairs in.
        /// </summary>
        private byte[] ID2ID(byte id2, byte id3, byte id4, byte id5)
        {
            return BitConverter.GetBytes((UInt16)((ASCII2INT(id2) << 12) | (ASCII2INT(id3) << 8) | (ASCII2INT(id4) << 4) | (ASCII2INT(id5))));
        }

        /// <summary>
        /// Accepts either case. Any byte that is not a hex digit, such as 'G', maps to 0.
        /// </summary>
        private int ASCII2INT(byte b)
        {
            if (b >= '0' && b <= '9')
            {
                return b - '0';
            }

            if (b >= 'A' && b <= 'F')
            {
                return b - 'A' + 10;
            }

            if (b >= 'a' && b <= 'f')
            {
                return b - 'a' + 10;
            }

            return 0;
        }

        /// <summary>
        /// Reads the fields in a fixed order and advances offset by each fixed size, or by the
        /// actual array length for the variable fields. Example: with a hardware-ID length of 4, a
        /// firmware length of 100 and a description length of 10, a valid file is
        /// 4+12+8+33+4+4+8+4+100+4+10 = 191 bytes. The reads use the fmd field while the final
        /// check uses the parameter, and the constructor passes the same array for both.
        /// </summary>
        private bool Parse(byte[] file)
        {
            int offset = 0;

            if (Mx5FmdFileParser.GetUid(fmd, offset, out uid) == false)
            {
                return false;
            }
            offset += Mx5FmdFileParser.UID_LENGTH;

            if (Mx5FmdFileParser.GetCrc32(fmd, offset, out crc32) == false)
            {
                return false;
            }
            offset += Mx5FmdFileParser.CRC32_LENGTH;

            if (Mx5FmdFileParser.GetJmp(fmd, offset, out jmp) == false)
            {
                return false;
            }
            offset += Mx5FmdFileParser.JMP_LENGTH;

            if (Mx5FmdFileParser.GetCert(fmd, offset, out certificate) == false)
            {
                return false;
            }
            offset += Mx5FmdFileParser.CERT_LENGTH;

            if (Mx5FmdFileParser.GetHwidSize(fmd, offset, out hwid_size) == false)
            {
                return false;
            }
            offset += Mx5FmdFileParser.HWID_SIZE_LENGTH;

            if (Mx5FmdFileParser.GetHwid(fmd, offset, hwid_size, out hwid) == false)
            {
                return false;
            }
            offset += hwid.Length;

            if (Mx5FmdFileParser.GetIv(fmd, offset, out iv) == false)
            {
                return false;
            }
            offset += Mx5FmdFileParser.IV_LENGTH;

            if (Mx5FmdFileParser.GetFwSize(fmd, offset, out fw_size) == false)
            {
                return false;
            }
            offset += Mx5FmdFileParser.FW_SIZE_LENGTH;

            if (Mx5FmdFileParser.GetFw(fmd, offset, fw_size, out fw) == false)
            {
                return false;
            }
            offset += fw.Length;

            if (Mx5FmdFileParser.GetDescSize(fmd, offset, out desc_size) == false)
            {
                return false;
            }
            offset += Mx5FmdFileParser.DESC_SIZE_LENGTH;

            if (Mx5FmdFileParser.GetDesc(fmd, offset, desc_size, out desc) == false)
            {
                return false;
            }
            offset += desc.Length;

            // Any trailing bytes after the description make the file invalid.
            if (offset != file.Length)
            {
                return false;
            }

            return true;
        }
    }
}
