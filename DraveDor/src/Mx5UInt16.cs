/*
 * Converts between a 16-bit value and two bytes in little-endian order, low byte first, regardless
 * of the host.
 */
using System;

namespace DraveDor {
    public class Mx5UInt16 {
        ushort _u16;

        /// <summary>
        /// h is the high byte: h = 0x12 and l = 0x34 give 0x1234.
        /// </summary>
        public Mx5UInt16 ( byte h, byte l ) {
            _u16 = (ushort) ( l | ( h << 8 ) );
        }
        /// <summary>
        /// Reads bytes[0] as the low byte, so {0x34, 0x12} gives 0x1234; the array needs at least
        /// two elements.
        /// </summary>
        public Mx5UInt16 ( byte[] bytes ) {
            _u16 = (ushort) ( bytes[ 0 ] | ( bytes[ 1 ] << 8 ) );
        }
        public Mx5UInt16 ( ushort u16 ) {
            _u16 = u16;
        }

        public ushort U16 {
            get { return _u16; }
            set { _u16 = value; }
        }

        public byte[] GetBytes ( ) {
            byte[] bytes = BitConverter.GetBytes( _u16 );
            // BitConverter follows host order, so reversing on big-endian hosts keeps the output
            // low byte first, matching GetUInt16.
            if( !BitConverter.IsLittleEndian ) {
                Array.Reverse( bytes );
            }
            return bytes;
        }

        public static byte[] GetBytes ( ushort u16 ) {
            byte[] bytes = BitConverter.GetBytes( u16 );
            if( !BitConverter.IsLittleEndian ) {
                Array.Reverse( bytes );
            }
            return bytes;
        }

        public static ushort GetUInt16 ( byte[] bytes ) {
            return (ushort) ( bytes[ 0 ] | ( bytes[ 1 ] << 8 ) );
        }
        public static ushort GetUInt16 ( byte[] bytes, int offset ) {
            return (ushort) ( bytes[ offset ] | ( bytes[ offset + 1 ] << 8 ) );
        }
    }
}
