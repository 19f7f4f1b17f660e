/*
 * Builds and checks the frames used by this protocol: two header bytes 0xAA 0xBB, a size byte, the
 * payload, and a checksum byte that makes the size, payload and checksum bytes sum to zero modulo
 * 256. Create and the one-argument constructor build such frames, CreatePacket builds only the
 * size-prefixed payload, and the IsValid overloads and GetPacket check and unpack received bytes.
 * The buffer-scanning overloads cut one frame out of a larger buffer by its size byte and hand it
 * to IsValid(byte[]), which does the header, size and checksum tests.
 */
using System;

namespace DraveDor.Mx5Protocol
{
    public class Mx5Bl3Frame
    {
        //############################################################################
        public const byte MX5BL3FRAME_SIZE = 64;
        public const byte MX5BL3FRAME_HEADER1 = 0xaa;                       // 10101010
        public const byte MX5BL3FRAME_HEADER2 = 0xbb;                       // 10111011
        //############################################################################
        private byte[] frame;                                               // 0x--, 0x--, <size>, [data], <checksum>
        //############################################################################
        public Mx5Bl3Frame() { }
        //############################################################################
        public Mx5Bl3Frame(byte[] pkt)
        {
            frame = new byte[3 + pkt.Length + 1];               // 0x--, 0x--, <size>, [data], <checksum>
            frame[0] = MX5BL3FRAME_HEADER1;                     //   0: 0x--
            frame[1] = MX5BL3FRAME_HEADER2;                     //   1: 0x--
            frame[2] = (byte)pkt.Length;                        //   2: size
            Array.Copy(pkt, 0, frame, 3, pkt.Length);           //   3: data
            // Checksum covers the size byte and payload. Example: payload 01 02 gives size 02, sum
            // 05, checksum FB, and 02+01+02+FB wraps to 00.
            frame[frame.Length - 1] = GetChecksum(frame, 2, pkt.Length + 1);
        }
        public Mx5Bl3Frame(byte[] pkt, int size)
        {
            // Copies at most size bytes and zero-pads a shorter pkt; padding adds nothing to the
            // byte sum, so a padded valid frame still passes IsValid.
            frame = new byte[size];
            if (pkt.Length >= frame.Length)
            {
                Array.Copy(pkt, frame, frame.Length);
                return;
            }
            Array.Copy(pkt, frame, pkt.Length);
        }
        //############################################################################
        public static byte[] Create(byte[] pkt)
        {
            // Same layout as the one-argument constructor; the length is cast to a byte, so a
            // payload over 255 bytes wraps, and one over 60 fails IsValid.
            byte[] frame = new byte[3 + pkt.Length + 1];                // 0x--, 0x--, <size>, [data], <checksum>
            frame[0] = MX5BL3FRAME_HEADER1;                             //   0: 0x--
            frame[1] = MX5BL3FRAME_HEADER2;                             //   1: 0x--
            frame[2] = (byte)pkt.Length;                                //   2: size
            Array.Copy(pkt, 0, frame, 3, pkt.Length);                   //   3: data
            frame[frame.Length - 1] = GetChecksum(frame, 2, pkt.Length + 1);
            return frame;
        }
        public static byte[] CreatePacket(byte[] pkt)                   // 2019-10-10
        {
            // No headers or checksum, so IsValid does not accept this form.
            byte[] frm = new byte[1 + pkt.Length];                      // <size>, [data]
            frm[0] = (byte)pkt.Length;                                  //   0: size
            Array.Copy(pkt, 0, frm, 1, pkt.Length);                     //   1: data
            return frm;
        }
        //############################################################################
        public byte[] FRAME { get { return frame; } set { frame = value; } }
        //############################################################################
        public bool VALID { get { return IsValid(); } }
        //############################################################################
        public bool IsValid()
        {
            return IsValid(frame);
        }
        //----------------------------------------------------------------------------
        public static bool IsValid(byte[] frame)
        {
            if (frame == null)
            {
                return false;
            }
            //........................................................................
            // HEADER bytes exist?
            if (frame.Length < 4)
            {
                return false;
            }
            //........................................................................
            // HEADER bytes valid?
            if (frame[0] != MX5BL3FRAME_HEADER1)
            {
                return false;
            }
            if (frame[1] != MX5BL3FRAME_HEADER2)
            {
                return false;
            }
            //........................................................................
            // size valid?
            if(frame[2] > MX5BL3FRAME_SIZE - 4)
            {
                return false;
            }
            //........................................................................
            // checksum valid?
            byte checksum = 0;
            // Sums every byte from the size byte to the end of the array, trailing bytes included,
            // rather than stopping where the size byte says.
            for (int i = 2; i < frame.Length; i++)
            {
                checksum += frame[i];
            }
            return (checksum == 0x00);
            //........................................................................
        }
        //----------------------------------------------------------------------------
        public static bool IsValid(byte[] buf, int pos, int size)
        {
            if (buf == null)
            {
                return false;
            }
            if (buf.Length < pos + size)
            {
                return false;
            }
            // Copies the slice so IsValid(byte[]) sees exactly this range; a range past the buffer
            // end returns false instead of throwing.
            byte[] frame = new byte[size];
            Array.Copy(buf, pos, frame, 0, size);
            return IsValid(frame);
        }
        //----------------------------------------------------------------------------
        public static bool IsValid(byte[] buf, int pos)
        {
            if (buf == null)
            {
                return false;
            }
            if (buf.Length < pos + 4)
            {
                return false;
            }

            if (buf[pos + 0] != MX5BL3FRAME_HEADER1)
            {
                return false;
            }
            if (buf[pos + 1] != MX5BL3FRAME_HEADER2)
            {
                return false;
            }
            byte size = buf[pos + 2];
            if(size > MX5BL3FRAME_SIZE - 4)
            {
                return false;
            }
            // The whole frame of 3 + size + 1 bytes must fit in buf before it is checked, so a
            // truncated frame is rejected here.
            if (buf.Length < pos + 3 + size + 1)
            {
                return false;
            }
            return IsValid(buf, pos, 3 + size + 1);
        }
        //----------------------------------------------------------------------------
        public static byte GetChecksum(byte[] buf, int pos, int size)
        {
            byte checksum = 0x00;
            for (int i = pos; i < pos + size; i++)
            {
                checksum += buf[i];
            }
            // Two's complement of the sum, so adding it to the summed bytes gives zero.
            checksum = (byte)(~checksum + 1);
            return checksum;
        }
        //############################################################################
        public byte[] GetPacket()
        {
            // Returns null for any frame that fails IsValid, including one whose array was never
            // set.
            if (!VALID) { return null; }
            // The payload length comes from the size byte, capped by the array length.
            byte[] pkt = new byte[Math.Min(frame[2], frame.Length - 4)];    // [data]
            Array.Copy(frame, 3, pkt, 0, pkt.Length);
            return pkt;
        }
        //----------------------------------------------------------------------------
        public static byte[] GetPacket(byte[] buf)
        {
            if (buf == null)
            {
                return null;
            }
            // Tries every start position and returns the payload of the first valid frame, so
            // leading bytes such as 00 AA before AA BB are skipped; positions with fewer than four
            // bytes left fail IsValid(buf, i).
            for (int i = 0; i < buf.Length; i++)
            {
                if (IsValid(buf, i))
                {
                    // Unlike GetPacket(), the length comes straight from the size byte, which
                    // IsValid(buf, i) has already confirmed fits in buf.
                    byte[] pkt = new byte[buf[i + 2]];                  // [data]
                    Array.Copy(buf, i + 3, pkt, 0, pkt.Length);
                    return pkt;
                }
            }
            return null;
        }
        //############################################################################
    }
}
