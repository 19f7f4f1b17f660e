/*
 * Builds a type-length-value profile record from a profile ID and an inner value TLV. It keeps the
 * ID and value objects alongside the flattened V array of the base Mx5TLV. All three filling
 * constructors build the same V layout, the ID's bytes followed by the value's bytes, from a
 * compact array, from a full TLV at an offset, or from ready objects. GetCompact turns a record
 * back into the compact form. Update swaps the inner value and rebuilds the outer bytes to match.
 */
using System;
using DraveDor.Mx5Protocol;

namespace DraveDor.Mx5Profile
{
    public class Mx5BL3Profile : Mx5TLV
    {
        Mx5BL3ProfileID id;
        Mx5TLV val;

        uint flags;
        string name = "";
        string text = "";

        /// <summary>
        /// Reads the compact form: a 16-bit profile ID from the first two bytes, then an inner TLV
        /// starting at index 2. The type is set to the fixed value 30, and L is the combined length
        /// of the ID and the value.
        /// </summary>
        public Mx5BL3Profile(byte[] array)
        {
            Mx5UInt16 profile_id = new Mx5UInt16(array[1], array[0]);

            id = new Mx5BL3ProfileID(profile_id.U16);
            val = new Mx5TLV(array, 2);
            T = 30;
            L = (byte)(id.Length + val.Length);
            byte[] v = new byte[id.Length + val.Length];
            Array.Copy(id.GetBytes(), 0, v, 0, id.GetBytes().Length);
            Array.Copy(val.GetBytes(), 0, v, id.GetBytes().Length, val.GetBytes().Length);
            V = v;
        }

        /// <summary>
        /// Reads a full TLV in place: type at offset, length at offset+1, the ID from offset+2 and
        /// the inner TLV four bytes later, so the ID is taken to fill four bytes.
        /// </summary>
        public Mx5BL3Profile(byte[] array, int offset)
        {
            id = new Mx5BL3ProfileID(array, offset + 2);
            val = new Mx5TLV(array, offset + 2 + 4);
            T = array[offset];
            L = array[offset + 1];
            byte[] v = new byte[id.Length + val.Length];
            Array.Copy(id.GetBytes(), 0, v, 0, id.GetBytes().Length);
            Array.Copy(val.GetBytes(), 0, v, id.GetBytes().Length, val.GetBytes().Length);
            V = v;
        }

        public Mx5BL3Profile(Mx5BL3ProfileID id, Mx5TLV val)
        {
            this.id = id;
            this.val = val;
            T = Mx5TLV.GetType(Mx5TLV.PROFILE_FORMAT, Mx5TLV.TLV_T_LENGTH_BYTE, Mx5TLV.PROFILE_TYPE);
            L = (byte)(id.Length + val.Length);
            byte[] v = new byte[id.Length + val.Length];
            Array.Copy(id.GetBytes(), 0, v, 0, id.GetBytes().Length);
            Array.Copy(val.GetBytes(), 0, v, id.GetBytes().Length, val.GetBytes().Length);
            V = v;
        }

        public Mx5BL3Profile()
        {
        }

        public string NAME
        {
            set
            {
                name = value;
            }
            get
            {
                return name;
            }
        }

        public string TEXT
        {
            set
            {
                text = value;
            }
            get
            {
                return text;
            }
        }

        public uint FLAGS
        {
            set
            {
                flags = value;
            }
            get
            {
                return flags;
            }
        }

        public ushort ID
        {
            get
            {
                return id.ID;
            }
        }

        public Mx5TLV VAL
        {
            get
            {
                return val;
            }
        }

        public byte[] GetCompact()
        {
           
            // Example: an inner TLV of 5 bytes gives a 7-byte array, the 2-byte ID followed by the
            // TLV bytes.
            byte[] compact = new byte[2+val.Length];
            Array.Copy(Mx5UInt16.GetBytes(ID), compact, 2);
            Array.Copy(val.GetBytes(), 0, compact, 2, val.Length);
            return compact;
        }

        public string GetSnapshot()
        {
            string snapshot = "";
            // Both branches yield four characters, so snapshots line up in columns; an ID of 0x1A
            // gives "001A".
            if (id == null)
            {
                snapshot += "    ";
            }
            else
                snapshot += id.ID.ToString("X4");


            return snapshot;
        }

        public static void Update(ref Mx5BL3Profile Profile, byte[] Value)
        {
            // The outer V is rebuilt by position. The first five bytes of the old V, the ID plus
            // the inner type byte, are kept, byte 5 takes the new length, and the value starts at
            // 6. Example: a 3-byte value gives L = 9 and a 9-byte V. For longer values the byte
            // casts keep only the low 8 bits of the length.
            Profile.VAL.L = (byte)Value.Length;
            Profile.VAL.V = Value;

            Profile.L = (byte)(6 + Value.Length);
            byte[] newProfile = new byte[6 + Value.Length];
            Array.Copy(Profile.V, newProfile, 5);
            newProfile[5] = (byte)Value.Length;
            Array.Copy(Value, 0, newProfile, 6, Value.Length);
            Profile.V = newProfile;
        }
    }
}
