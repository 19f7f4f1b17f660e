/*
 * Builds and edits byte buffers by appending, inserting at an index, or overwriting at an index,
 * with overloads that first turn a ushort, int, uint or string into bytes. The instance methods
 * apply these edits to a held array, while the static methods take a source array and return the
 * result. Each edit with non-null input allocates a fresh array and copies into it, so the
 * previous array is left untouched.
 */
using System;

namespace DraveDor {
    public class Mx5Bytes {
        /// <summary>
        /// Current buffer; it starts empty with the parameterless constructor and is replaced, not
        /// mutated, by each edit.
        /// </summary>
        byte[] bytes;
        public Mx5Bytes ( ) {
            bytes = new byte[ 0 ];
        }
        /// <summary>
        /// Keeps the caller's array reference rather than copying it; the first edit replaces the
        /// field, so from then on the caller's array no longer tracks the buffer.
        /// </summary>
        public Mx5Bytes ( byte[] bytes ) {
            this.bytes = bytes;
        }

        /// <summary>
        /// Exposes the live array reference; a value read before any asm, ins or ovr call is stale
        /// afterwards.
        /// </summary>
        public byte[] BYTES {
            get { return bytes; }
            set { bytes = value; }
        }

        /// <summary>
        /// Appends v after the current content, and a null v leaves the buffer unchanged. Example:
        /// {1,2} plus {3,4} gives {1,2,3,4}.
        /// </summary>
        public void asm ( byte[] v ) {
            if( v != null ) {
                byte[] tmp = new byte[ bytes.Length + v.Length ];
                Array.Copy( bytes, tmp, bytes.Length );
                Array.Copy( v, 0, tmp, bytes.Length, v.Length );
                bytes = tmp;
            }
        }
        public void asm ( byte v ) {
            byte[] tmp = new byte[ bytes.Length + 1 ];
            Array.Copy( bytes, tmp, bytes.Length );
            tmp[ bytes.Length ] = v;
            bytes = tmp;
        }
        /// <summary>
        /// Numeric overloads use BitConverter, so byte order follows the host; on a little-endian
        /// machine 0x1234 appends 0x34 then 0x12. A ushort adds 2 bytes, and an int or uint adds 4.
        /// </summary>
        public void asm ( ushort v ) {
            asm( BitConverter.GetBytes( v ) );
        }
        public void asm ( int v ) {
            asm( BitConverter.GetBytes( v ) );
        }
        public void asm ( uint v ) {
            asm( BitConverter.GetBytes( v ) );
        }
        /// <summary>
        /// ASCIIEncoding gives one byte per character and replaces any character outside ASCII with
        /// '?'.
        /// </summary>
        public void asm ( string v ) {
            asm( new System.Text.ASCIIEncoding( ).GetBytes( v ) );
        }

        /// <summary>
        /// Inserts v before index pos by copying the head, then v, then the tail shifted right by
        /// v.Length. pos must lie in 0..Length, otherwise Array.Copy throws. Example: {1,2,3} with
        /// {9,9} at 1 gives {1,9,9,2,3}, and pos equal to Length acts as an append.
        /// </summary>
        public void ins ( int pos, byte[] v ) {
            if( v != null ) {
                byte[] tmp = new byte[ bytes.Length + v.Length ];
                Array.Copy( bytes, tmp, pos );
                Array.Copy( v, 0, tmp, pos, v.Length );
                Array.Copy( bytes, pos, tmp, pos + v.Length, bytes.Length - pos );
                bytes = tmp;
            }
        }
        public void ins ( int pos, byte v ) {
            byte[] tmp = new byte[ bytes.Length + 1 ];
            Array.Copy( bytes, tmp, pos );
            tmp[ pos ] = v;
            Array.Copy( bytes, pos, tmp, pos + 1, bytes.Length - pos );
            bytes = tmp;
        }
        public void ins ( int pos, ushort v ) {
            ins( pos, BitConverter.GetBytes( v ) );
        }
        public void ins ( int pos, int v ) {
            ins( pos, BitConverter.GetBytes( v ) );
        }
        public void ins ( int pos, uint v ) {
            ins( pos, BitConverter.GetBytes( v ) );
        }
        public void ins ( int pos, string v ) {
            ins( pos, new System.Text.ASCIIEncoding( ).GetBytes( v ) );
        }

        /// <summary>
        /// Writes v over the content starting at pos. If it runs past the end, the buffer grows to
        /// pos + v.Length and any gap between the old end and pos stays zero. Example: {1,2} with
        /// {7} at 4 gives {1,2,0,0,7}, while {1,2} with {5} at 0 gives {5,2}.
        /// </summary>
        public void ovr ( int pos, byte[] v ) {
            if( v != null ) {
                byte[] tmp;
                if( bytes.Length < pos + v.Length ) {
                    tmp = new byte[ pos + v.Length ];
                }
                else {
                    tmp = new byte[ bytes.Length ];
                }
                Array.Copy( bytes, tmp, bytes.Length );
                Array.Copy( v, 0, tmp, pos, v.Length );
                bytes = tmp;
            }
        }
        /// <summary>
        /// Same growth rule for a single byte: the new length is the larger of the old length and
        /// pos + 1.
        /// </summary>
        public void ovr ( int pos, byte v ) {
            byte[] tmp;
            if( bytes.Length < pos + 1 ) {
                tmp = new byte[ pos + 1 ];
            }
            else {
                tmp = new byte[ bytes.Length ];
            }
            Array.Copy( bytes, tmp, bytes.Length );
            tmp[ pos ] = v;
            bytes = tmp;
        }
        public void ovr ( int pos, ushort v ) {
            ovr( pos, BitConverter.GetBytes( v ) );
        }
        public void ovr ( int pos, int v ) {
            ovr( pos, BitConverter.GetBytes( v ) );
        }
        public void ovr ( int pos, uint v ) {
            ovr( pos, BitConverter.GetBytes( v ) );
        }
        public void ovr ( int pos, string v ) {
            ovr( pos, new System.Text.ASCIIEncoding( ).GetBytes( v ) );
        }


        /// <summary>
        /// The static forms mirror the instance methods but work on src and return the result; src
        /// itself is never written.
        /// </summary>
        public static byte[] asm ( byte[] src, byte[] v ) {
            if( v != null ) {
                byte[] tmp = new byte[ src.Length + v.Length ];
                Array.Copy( src, tmp, src.Length );
                Array.Copy( v, 0, tmp, src.Length, v.Length );
                return tmp;
            }
            else {
                // With a null v, the same src reference comes back rather than a copy, so the
                // caller may end up sharing it.
                return src;
            }
        }
        public static byte[] asm ( byte[] src, byte v ) {
            byte[] tmp = new byte[ src.Length + 1 ];
            Array.Copy( src, tmp, src.Length );
            tmp[ src.Length ] = v;
            return tmp;
        }
        public static byte[] asm ( byte[] src, ushort v ) {
            return Mx5Bytes.asm( src, BitConverter.GetBytes( v ) );
        }
        public static byte[] asm ( byte[] src, int v ) {
            return Mx5Bytes.asm( src, BitConverter.GetBytes( v ) );
        }
        public static byte[] asm ( byte[] src, uint v ) {
            return Mx5Bytes.asm( src, BitConverter.GetBytes( v ) );
        }
        public static byte[] asm ( byte[] src, string v ) {
            return Mx5Bytes.asm( src, new System.Text.ASCIIEncoding( ).GetBytes( v ) );
        }

        /// <summary>
        /// Uses the same head, insert and tail copy as the instance ins; a pos outside
        /// 0..src.Length makes Array.Copy throw.
        /// </summary>
        public static byte[] ins ( byte[] src, int pos, byte[] v ) {
            if( v != null ) {
                byte[] tmp = new byte[ src.Length + v.Length ];
                Array.Copy( src, 0, tmp, 0, pos );
                Array.Copy( v, 0, tmp, pos, v.Length );
                Array.Copy( src, pos, tmp, pos + v.Length, src.Length - pos );
                return tmp;
            }
            else {
                return src;
            }
        }
        public static byte[] ins ( byte[] src, int pos, byte v ) {
            byte[] tmp = new byte[ src.Length + 1 ];
            Array.Copy( src, 0, tmp, 0, pos );
            tmp[ pos ] = v;
            Array.Copy( src, pos, tmp, pos + 1, src.Length - pos );
            return tmp;
        }
        public static byte[] ins ( byte[] src, int pos, ushort v ) {
            return Mx5Bytes.ins( src, pos, BitConverter.GetBytes( v ) );
        }
        public static byte[] ins ( byte[] src, int pos, int v ) {
            return ins( src, pos, BitConverter.GetBytes( v ) );
        }
        public static byte[] ins ( byte[] src, int pos, uint v ) {
            return ins( src, pos, BitConverter.GetBytes( v ) );
        }
        public static byte[] ins ( byte[] src, int pos, string v ) {
            return ins( src, pos, new System.Text.ASCIIEncoding( ).GetBytes( v ) );
        }

        /// <summary>
        /// The result length is max(src.Length, pos + v.Length), and unwritten positions past the
        /// old end are zero.
        /// </summary>
        public static byte[] ovr ( byte[] src, int pos, byte[] v ) {
            if( v != null ) {
                byte[] tmp;
                if( src.Length < pos + v.Length ) {
                    tmp = new byte[ pos + v.Length ];
                }
                else {
                    tmp = new byte[ src.Length ];
                }
                Array.Copy( src, tmp, src.Length );
                Array.Copy( v, 0, tmp, pos, v.Length );
                return tmp;
            }
            else {
                return src;
            }
        }
        public static byte[] ovr ( byte[] src, int pos, byte v ) {
            byte[] tmp;
            if( src.Length < pos + 1 ) {
                tmp = new byte[ pos + 1 ];
            }
            else {
                tmp = new byte[ src.Length ];
            }
            Array.Copy( src, tmp, src.Length );
            tmp[ pos ] = v;
            return tmp;
        }
        public static byte[] ovr ( byte[] src, int pos, ushort v ) {
            return ovr( src, pos, BitConverter.GetBytes( v ) );
        }
        public static byte[] ovr ( byte[] src, int pos, int v ) {
            return ovr( src, pos, BitConverter.GetBytes( v ) );
        }
        public static byte[] ovr ( byte[] src, int pos, uint v ) {
            return ovr( src, pos, BitConverter.GetBytes( v ) );
        }
        public static byte[] ovr ( byte[] src, int pos, string v ) {
            return ovr( src, pos, new System.Text.ASCIIEncoding( ).GetBytes( v ) );
        }
    }
}
