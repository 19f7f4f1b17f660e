/*
 * Parses a firmware update package from a byte array and answers questions about it: which
 * hardware IDs it supports, text summaries, and bootloader profiles carrying its checksum and jump
 * words. The constructor runs Parse once, and every other member relies on the fields Parse
 * filled, so they are meaningful only when VALID is true. Parse walks the package in a fixed order
 * with a running offset, handing each bounds-checked read to the nested parser. The package must
 * end exactly where the description ends.
 */
using System;
using System.Text;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5FMD
{
    public class Mx5FmdFileCertificate
    {
        private byte[] cert;
        public Mx5FmdFileCertificate(byte[] cert)
        {
            this.cert = cert;
        }
        public byte[] CERT { get { return this.cert; } }
    }
    public class Mx5FmdFile
    {
        private byte[] fmd;
        private bool valid;
        private uint uid;
        private uint[] crc32;
        private uint[] jmp;
        private Mx5FmdFileCertificate certificate;
        private uint hwid_size;
        private byte[] hwid;
        private byte[] iv;
        private uint fw_size;
        private byte[] fw;
        private uint desc_size;
        private byte[] desc;
        
        /// <summary>
        /// fmd must not be null, and the array is kept by reference, not copied.
        /// </summary>
        public Mx5FmdFile(byte[] fmd)
        {
            this.fmd = fmd;
            this.valid = this.Parse(fmd);
        }

        public bool VALID { get { return this.valid; } }

        /// <summary>
        /// Prints each supported hardware ID as a 16-bit little-endian pair, so the bytes 34 12
        /// print as "1234 ". A trailing odd byte is dropped by the division.
        /// </summary>
        public string GetFileInfo1()
        {
            string info = "Supported Hareware ID(s): ";
            for (uint i = 0; i < this.hwid_size / 2; i++)
            {
                ushort M = (ushort)((hwid[i * 2]) + ((hwid[i * 2 + 1]) << 8));
                info += M.ToString("X4") + " ";
            }
            return info;
        }
        public string GetFileInfo2()
        {

            // The version text comes from Mx5UID.GetVersion applied to the package ID. The ID
            // itself is printed as eight hex digits.
            string info = "Firmware Ver: " + Mx5UID.GetVersion(uid);
            info += "     Firmware ID: " + this.uid.ToString("X8");
            return info;
        }
        public Mx5FmdFileCertificate CERT { get { return this.certificate; } }

        public byte[] IV { get { return this.iv; } }
        /// <summary>
        /// A fixed value that does not depend on the package contents.
        /// </summary>
        public uint ADDRESS { get { return 0x08006000; } } 
        public byte[] DATA { get { return this.fw; } }
        public byte[] DESC { get { return this.desc; } }

        /// <summary>
        /// Returns false for a null ID and true for any ID whose length is not 14. A 14-byte ID
        /// matches only if its bytes 2 to 5, read as hex text, form a listed hardware ID. For
        /// example, "9104" becomes 0x9104, stored as 04 91, and is compared pairwise with the hwid
        /// bytes.
        /// </summary>
        public bool Support(byte[] id)
        {
            if (id != null)
            {
                if (id.Length == 14)
                {
                    if (this.hwid != null && this.VALID)
                    {
                        byte[] hwid = this.ID2ID(id[2], id[3], id[4], id[5]);
                        for (int i = 0; i + 1 < this.hwid_size; i += 2)
                        {
                            if (this.hwid[i] == hwid[0] && this.hwid[i + 1] == hwid[1])
                            {
                                return true;
                            }
                        }
                    }
                }
                else return true;
            }
            return false;
        }

        /// <summary>
        /// Packs the three checksum words into 12 bytes in host byte order. It wraps them as a TLV
        /// with tag 0x24 and length 12 under profile ID 0x3203.
        /// </summary>
        public Mx5BL3Profile GetCrc32()
        {
          byte[] valP8 = new byte[12];
          Array.Copy(BitConverter.GetBytes(this.crc32[0]), 0, valP8, 0, 4);
          Array.Copy(BitConverter.GetBytes(this.crc32[1]), 0, valP8, 4, 4);
          Array.Copy(BitConverter.GetBytes(this.crc32[2]), 0, valP8, 8, 4);
          return new Mx5BL3Profile(new Mx5BL3ProfileID((ushort)0x3203), new Mx5TLV((byte)0x24, (byte)valP8.Length, valP8));
        }
        /// <summary>
        /// Works like GetCrc32 but with the two jump words, giving 8 bytes under profile ID 0x3300.
        /// </summary>
        public Mx5BL3Profile GetJump()
        {
          byte[] valP8 = new byte[8];
          Array.Copy(BitConverter.GetBytes(this.jmp[0]), 0, valP8, 0, 4);
          Array.Copy(BitConverter.GetBytes(this.jmp[1]), 0, valP8, 4, 4);
          return new Mx5BL3Profile(new Mx5BL3ProfileID((ushort)0x3300), new Mx5TLV((byte)0x24, (byte)valP8.Length, valP8));
        }

        /// <summary>
        /// Combines four hex characters, most significant first: "1A2b" gives 0x1A2B, returned as
        /// the bytes 2B 1A in host byte order.
        /// </summary>
        private byte[] ID2ID(byte id2, byte id3, byte id4, byte id5)
        {
            int id = ((ASCII2INT(id2) << 3 * 4) | (ASCII2INT(id3) << 2 * 4) | (ASCII2INT(id4) << 1 * 4) | ASCII2INT(id5));
            return BitConverter.GetBytes((ushort)id);
        }
        /// <summary>
        /// Any character that is not a hex digit counts as 0, so "9G04" reads as 0x9004.
        /// </summary>
        private int ASCII2INT(byte b)
        {
            if (b >= '0' && b <= '9') return (b - '0');
            else if (b >= 'A' && b <= 'F') return (b - 'A' + 0x0A);
            else if (b >= 'a' && b <= 'f') return (b - 'a' + 0x0A);
            return 0x00;
        }
        /// <summary>
        /// The fixed parts take 77 bytes: ID 4, checksums 12, jump 8, certificate 33, then the
        /// hardware ID, firmware and description size fields at 4 bytes each, and the IV at 8. With
        /// 4 hardware ID bytes, 1000 firmware bytes and 10 description bytes, the package must be
        /// exactly 1091 bytes. The first read that runs past the end returns false and leaves the
        /// later fields unset.
        /// </summary>
        private bool Parse(byte[] file)
        {
            int offset = 0;
            if (Mx5FmdFileParser.GetUid(this.fmd, offset, out this.uid) == false) return false;
            offset += 4;
            if (Mx5FmdFileParser.GetCrc32(this.fmd, offset, out this.crc32) == false) return false;
            offset += 12;
            if (Mx5FmdFileParser.GetJmp(this.fmd, offset, out this.jmp) == false) return false;
            offset += 8;
            if (Mx5FmdFileParser.GetCert(this.fmd, offset, out this.certificate) == false) return false;
            offset += 33;
            if (Mx5FmdFileParser.GetHwidSize(this.fmd, offset, out this.hwid_size) == false) return false;
            offset += 4;
            if (Mx5FmdFileParser.GetHwid(this.fmd, offset, this.hwid_size, out this.hwid) == false) return false;
            offset += this.hwid.Length;
            if (Mx5FmdFileParser.GetIv(this.fmd, offset, out this.iv) == false) return false;
            offset += 8;
            if (Mx5FmdFileParser.GetFwSize(this.fmd, offset, out this.fw_size) == false) return false;
            offset += 4;
            if (Mx5FmdFileParser.GetFw(this.fmd, offset, this.fw_size, out this.fw) == false) return false;
            offset += this.fw.Length;
            if (Mx5FmdFileParser.GetDescSize(this.fmd, offset, out this.desc_size) == false) return false;
            offset += 4;
            if (Mx5FmdFileParser.GetDesc(this.fmd, offset, this.desc_size, out this.desc) == false) return false;
            offset += this.desc.Length;
            // Trailing bytes after the description also make the package invalid.
            if (offset != file.Length) return false;
            return true;
        }

        /// <summary>
        /// Each reader checks that its field fits before reading. On failure it sets its out value
        /// to zero or null and returns false. Multi-byte integers are read with BitConverter, so
        /// they follow the host byte order.
        /// </summary>
        private class Mx5FmdFileParser
        {
            private const int UID_LENGTH = 4;
            private const int CRC32_LENGTH = 12;
            private const int JMP_LENGTH = 8;
            private const int CERT_LENGTH = 33;
            private const int HWID_SIZE_LENGTH = 4;
            private const int HWID_LENGTH = 0;
            private const int IV_LENGTH = 8;
            private const int FW_SIZE_LENGTH = 4;
            private const int FW_LENGTH = 0;
            private const int DESC_SIZE_LENGTH = 4;
            private const int DESC_LENGTH = 0;

            public static bool GetUid(byte[] fmd, int offset, out uint Uid)
            {
                if (fmd.Length >= offset + UID_LENGTH)
                {
                    Uid = BitConverter.ToUInt32(fmd, offset);
                    return true;
                }
                Uid = 0;
                return false;
            }

            public static bool GetCrc32(byte[] fmd, int offset, out uint[] crc32)
            {
                if (fmd.Length >= offset + CRC32_LENGTH)
                {
                    crc32 = new uint[3];
                    crc32[0] = BitConverter.ToUInt32(fmd, offset);
                    crc32[1] = BitConverter.ToUInt32(fmd, offset + 4);
                    crc32[2] = BitConverter.ToUInt32(fmd, offset + 8);
                    return true;
                }
                crc32 = null;
                return false;
            }
            public static bool GetJmp(byte[] fmd, int offset, out uint[] jmp)
            {
                if (fmd.Length >= offset + JMP_LENGTH)
                {
                    jmp = new uint[2];
                    jmp[0] = BitConverter.ToUInt32(fmd, offset);
                    jmp[1] = BitConverter.ToUInt32(fmd, offset + 4);
                    return true;
                }
                jmp = null;
                return false;
            }
            public static bool GetCert(byte[] fmd, int offset, out Mx5FmdFileCertificate certificate)
            {
                if (fmd.Length >= offset + CERT_LENGTH)
                {
                    byte[] cert = new byte[CERT_LENGTH];
                    Array.Copy(fmd, offset, cert, 0, CERT_LENGTH);
                    certificate = new Mx5FmdFileCertificate(cert);
                    return true;
                }
                certificate = null;
                return false;
            }
            public static bool GetHwidSize(byte[] fmd, int offset, out uint hwid_size)
            {
                if (fmd.Length >= offset + HWID_SIZE_LENGTH)
                {
                    hwid_size = BitConverter.ToUInt32(fmd, offset);
                    return true;
                }
                hwid_size = 0;
                return false;
            }
            /// <summary>
            /// int plus uint widens to long, so a very large size fails this check instead of
            /// wrapping around.
            /// </summary>
            public static bool GetHwid(byte[] fmd, int offset, uint hwid_size, out byte[] hwid)
            {
                if (fmd.Length >= offset + hwid_size)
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
                if (fmd.Length >= offset + IV_LENGTH)
                {
                    iv = new byte[IV_LENGTH];
                    Array.Copy(fmd, offset, iv, 0, IV_LENGTH);
                    return true;
                }
                iv = null;
                return false;
            }
            public static bool GetFwSize(byte[] fmd, int offset, out uint fw_size)
            {
                if (fmd.Length >= offset + FW_SIZE_LENGTH)
                {
                    fw_size = BitConverter.ToUInt32(fmd, offset);
                    return true;
                }
                fw_size = 0;
                return false;
            }
            public static bool GetFw(byte[] fmd, int offset, uint fw_size, out byte[] fw)
            {
                if (fmd.Length >= offset + fw_size)
                {
                    fw = new byte[fw_size];
                    Array.Copy(fmd, offset, fw, 0, fw_size);
                    return true;
                }
                fw = null;
                return false;
            }
            public static bool GetDescSize(byte[] fmd, int offset, out uint desc_size)
            {
                if (fmd.Length >= offset + DESC_SIZE_LENGTH)
                {
                    desc_size = BitConverter.ToUInt32(fmd, offset);
                    return true;
                }
                desc_size = 0;
                return false;
            }
            public static bool GetDesc(byte[] fmd, int offset, uint desc_size, out byte[] desc)
            {
                if (fmd.Length >= offset + desc_size)
                {
                    desc = new byte[desc_size];
                    Array.Copy(fmd, offset, desc, 0, desc_size);
                    return true;
                }
                desc = null;
                return false;
            }
        }
    }
}
