/*
 * Packs a 32-bit identifier from version, OEM, project, PCB, module and three software-version
 * fields, and reads each field back by shifting and masking. The second packing constructor writes
 * one 13-bit HWID over bits 16-28, the same bits that PRJ, PCB and MDL hold in the first, so both
 * views read the same stored value. Mx5UInt16 and Mx5UInt32 read byte arrays low byte first and
 * write bytes low byte first on any host.
 */
using System;
using System.Text;
using System.Linq;


namespace DraveDor
{
    #region Mx5UID Class

    /// <summary>
    /// The id is set only by a constructor, and each argument is masked before shifting, so extra
    /// bits are dropped instead of spilling into a neighbour, e.g. prj 0x1F is stored as 0xF.
    /// </summary>
    public class Mx5UID
    {
        /// <summary>
        /// Constructors apply a mask before shifting and getters apply it after, so each mask and
        /// its shift below must describe the same field.
        /// </summary>
        private const UInt32 MX5ID_MASK_VER = 0x00000003;
        private const UInt32 MX5ID_MASK_OEM = 0x00000001;
        private const UInt32 MX5ID_MASK_PRJ = 0x0000000f;
        private const UInt32 MX5ID_MASK_PCB = 0x00000001;
        private const UInt32 MX5ID_MASK_MDL = 0x000000ff;
        private const UInt32 MX5ID_MASK_M   = 0x0000001f;
        private const UInt32 MX5ID_MASK_N   = 0x0000007f;
        private const UInt32 MX5ID_MASK_R   = 0x0000000f;
         
        /// <summary>
        /// The fields tile the word with no gaps: R 0-3, N 4-10, M 11-15, MDL 16-23, PCB 24, PRJ
        /// 25-28, OEM 29, VER 30-31.
        /// </summary>
        private const Int32 MX5ID_SHIFT_VER = 30;
        private const Int32 MX5ID_SHIFT_OEM = 29;
        private const Int32 MX5ID_SHIFT_PRJ = 25;
        private const Int32 MX5ID_SHIFT_PCB = 24;
        private const Int32 MX5ID_SHIFT_MDL = 16;
        private const Int32 MX5ID_SHIFT_M   = 11;
        private const Int32 MX5ID_SHIFT_N   =  4;
        private const Int32 MX5ID_SHIFT_R   =  0;

        private const UInt32 MX5ID_MASK_HWID = 0x00001fff;
        private const Int32 MX5ID_SHIFT_HWID = 16;

        private UInt32 id;

        public Mx5UID()
        {
            // Read through the masks above, this gives PRJ 1, MDL 1, M 3, and 0 for every other
            // field, so VERSION is "3.0.0" and HWID is 0x201.
            id = 0x02011800;
        }

        public Mx5UID(UInt32 id)
        {
            this.id = id;
        }


        // | 1111 1111 | 1111 1111 | 1111 1111 | 1111 1111 |
        // |~31|30 |~25|24 |23      ~16|15  ~11|10 ~ 4|3 ~0 |
        // | V | O | P | P | module id | M vrs | N vrs |R vrs|
        // |  HW id    | SW vrs (1)    | SW vrs (2)  (4)   |
        public Mx5UID(UInt32 ver, UInt32 oem, UInt32 prj, UInt32 pcb, UInt32 mdl, UInt32 m, UInt32 n, UInt32 r)
        {
            // Example: ver 1, m 2, n 3, r 4 and the rest 0 give 0x40000000 | 0x1000 | 0x30 | 0x4 =
            // 0x40001034.
            id = ((ver & MX5ID_MASK_VER) << MX5ID_SHIFT_VER) |
                 ((oem & MX5ID_MASK_OEM) << MX5ID_SHIFT_OEM) |
                 ((prj & MX5ID_MASK_PRJ) << MX5ID_SHIFT_PRJ) |
                 ((pcb & MX5ID_MASK_PCB) << MX5ID_SHIFT_PCB) |
                 ((mdl & MX5ID_MASK_MDL) << MX5ID_SHIFT_MDL) |
                 ((m & MX5ID_MASK_M) << Mx5UID.MX5ID_SHIFT_M) |
                 ((n & MX5ID_MASK_N) << MX5ID_SHIFT_N) |
                 (r & MX5ID_MASK_R);
        }

        public Mx5UID(UInt32 ver, UInt32 oem, UInt32 hwid, UInt32 m, UInt32 n, UInt32 r )
        {
            // hwid 0x201 lands as 0x02010000, the same bits as prj 1 and mdl 1 in the other
            // constructor.
            id = ((ver & MX5ID_MASK_VER) << MX5ID_SHIFT_VER ) |
                 ((oem & MX5ID_MASK_OEM) << MX5ID_SHIFT_OEM ) |
                 ((hwid & MX5ID_MASK_HWID) << MX5ID_SHIFT_HWID) |
                 ((m & MX5ID_MASK_M) << Mx5UID.MX5ID_SHIFT_M) |
                 ((n & MX5ID_MASK_N) << MX5ID_SHIFT_N) |
                 (r & MX5ID_MASK_R);
        }

        public UInt32 ID
        {
            get
            {
                return id;
            }
        }


        public UInt32 VER
        {
            get
            {
                return (id >> MX5ID_SHIFT_VER) & MX5ID_MASK_VER;
            }
        }


        public UInt32 OEM
        {
            get
            {
                return ((id >> MX5ID_SHIFT_OEM) & MX5ID_MASK_OEM);
            }
        }


        public UInt32 PRJ
        {
            get
            {
                return ((id >> MX5ID_SHIFT_PRJ) & MX5ID_MASK_PRJ);
            }

        }

        public UInt32 PCB
        {
            get
            {
                return ((id >> MX5ID_SHIFT_PCB) & MX5ID_MASK_PCB);
            }

        }

        public UInt32 MDL
        {
            get
            {
                return ((id >> MX5ID_SHIFT_MDL) & MX5ID_MASK_MDL);
            }
        }

        
        public UInt32 M
        {
            get
            {
                return ((id >> MX5ID_SHIFT_M) & MX5ID_MASK_M);
            }
        }


        public UInt32 N
        {
            get
            {
                return ((id >> MX5ID_SHIFT_N) & MX5ID_MASK_N);
            }
        }

        public UInt32 R
        {
            get
            {
                // R sits at bit 0, so it needs no shift.
                return (id & MX5ID_MASK_R);
            }
        }

        public UInt32 HWID
        {
            get
            {
                return ((id >> MX5ID_SHIFT_HWID) & MX5ID_MASK_HWID);
            }
        }


        /// <summary>
        /// The three fields are shown in decimal, e.g. id 0x40001034 gives "2.3.4".
        /// </summary>
        public String VERSION
        {
            get
            {
                return M.ToString() + "." + N.ToString() + "." + R.ToString();
            }
        }

        public Byte[] GetBytes()
        {
            // Uses host byte order, unlike Mx5UInt32.GetBytes, which always puts the low byte
            // first, so the two differ on a big-endian host.
            return BitConverter.GetBytes(this.id);
        }

        public override String ToString()
        {
            // Always eight uppercase hex digits with leading zeros, e.g. "02011800".
            return id.ToString("X8");
        }

        public static String GetVersion(UInt32 Id)
        {
            Mx5UID id = new Mx5UID(Id);
            return id.VERSION;
        }
    }
    #endregion

    #region Mx5UInt16 Class
    public class Mx5UInt16
    {
        private UInt16 _u16;

        public Mx5UInt16(Byte h, Byte l )
        {
            // Here the high byte comes first, while the array constructor takes bytes[0] as the
            // low byte, so (0x12, 0x34) and { 0x34, 0x12 } both give 0x1234.
            _u16 = (UInt16)((l) | (h << 8));
        }

        public Mx5UInt16(Byte[] bytes)
        {
            // Needs at least two elements; a shorter array throws and later elements are ignored.
            _u16 = (UInt16)((bytes[0]) | (bytes[1] << 8));
        }

        public Mx5UInt16(UInt16 u16)
        {
            _u16 = u16;
        }

        public UInt16 U16
        {
            get
            {
                return _u16;
            }

            set
            {
                _u16 = value;
            }
        }

        public Byte[] GetBytes()
        {
            // Reversed on big-endian hosts so the result is always low byte first, the order that
            // GetUInt16 reads back.
            Byte[] bytes = BitConverter.GetBytes(_u16);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static Byte[] GetBytes(UInt16 u16)
        {
            Byte[] bytes = BitConverter.GetBytes(u16);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static UInt16 GetUInt16(Byte[] bytes)
        {
            return (UInt16)((bytes[0]) | (bytes[1] << 8));
        }

        public static UInt16 GetUInt16(Byte[] bytes, Int32 offset)
        {
            // Reads bytes[offset] as the low byte and bytes[offset + 1] as the high byte; the pair
            // must lie inside the array.
            return (UInt16)((bytes[offset]) | (bytes[offset + 1] << 8));
        }

    }
    #endregion

    #region Mx5UInt32 Class
    public class Mx5UInt32
    {
        private UInt32 _u32;

      
        public Mx5UInt32(Byte[] bytes)
        {
            // Low byte first, e.g. { 0x00, 0x18, 0x01, 0x02 } gives 0x02011800.
            _u32 = (UInt32)((bytes[0]) | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
        }

        public Mx5UInt32(UInt32 u32)
        {
            _u32 = u32;
        }

        public UInt32 U32
        {
            get
            {
                return _u32;
            }

            set
            {
                _u32 = value;
            }
        }

        public Byte[] GetBytes()
        {
            Byte[] bytes = BitConverter.GetBytes(_u32);
            // As in Mx5UInt16, reversal keeps the output low byte first, the order GetUInt32
            // expects.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static Byte[] GetBytes(UInt32 u32)
        {
            Byte[] bytes = BitConverter.GetBytes(u32);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static UInt32 GetUInt32(Byte[] bytes)
        {
            return (UInt32)((bytes[0]) | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
        }

        public static UInt32 GetUInt32(Byte[] bytes, Int32 offset)
        {
            // Reads four bytes from offset up, so offset + 3 must be inside the array.
            return (UInt32)((bytes[offset]) | (bytes[offset + 1] << 8) | (bytes[offset + 2] << 16) | (bytes[offset + 3] << 24));
        }
    }
    #endregion

}
