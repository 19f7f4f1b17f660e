/*
 * Programs flash on a device through an Mx5Bl3Master: every operation is one m.Fmd call with a
 * command byte (0x00 to 0x03), a header array and a payload, and any reply is read afterwards from
 * m.RESPONSE. BurnFlash ties the rest together: it calls GetInfo() to load the layout fields,
 * checks the target range against them, streams each page in chunks with WritePage, commits it
 * with BurnPage, then asks for a CRC over the written range and compares it with one computed
 * locally. The layout fields are shared state that only GetInfo() fills, so BurnFlash's range
 * checks use values fetched in the same call.
 */
using System;
using System.Text;
using DraveDor.Mx5Security;

namespace DraveDor.Mx5Protocol
{
    public class Mx5Bl3FmdDl
    {
        //############################################################################
        private Mx5Bl3Master m;
        //----------------------------------------------------------------------------
        private UInt32 flash_size;                          // [   4 Byte] unit [kByte]
        private UInt32 flash_total_pages;                   // [   4 Byte]
        private UInt32 flash_min_page_num;                  // [   4 Byte]
        private UInt32 flash_max_page_num;                  // [   4 Byte]
        /// <summary>
        /// flash_min_page_size is the only size field BurnFlash uses: it fixes how many bytes are
        /// sent and burned per page.
        /// </summary>
        private UInt32 flash_min_page_size;                 // [   4 Byte] unit [Byte]
        private UInt32 flash_max_page_size;                 // [   4 Byte] unit [Byte]
        private UInt32 flash_address;                       // [   4 Byte] 
        /// <summary>
        /// BurnFlash accepts a target only if it lies between flash_application_address and
        /// flash_application_address plus this size.
        /// </summary>
        private UInt32 flash_application_size;              // [   4 Byte] unit [Byte]
        private UInt32 flash_application_address;           // [   4 Byte] 
        //############################################################################
        public Mx5Bl3FmdDl(Mx5Bl3Master m)
        {
            this.m = m;
        }
        //############################################################################
        public bool GetInfo()
        {
            if (m.Fmd(0x00, new byte[] { 0x00 }, null))
            {
                // Nine 4-byte values are read at offsets 3, 7, up to 35, in machine byte order, so
                // the reply must hold at least 39 bytes or BitConverter throws; a failed Fmd
                // leaves every field unchanged.
                flash_size = BitConverter.ToUInt32(m.RESPONSE,  3);
                flash_total_pages = BitConverter.ToUInt32(m.RESPONSE, 7);
                flash_min_page_num = BitConverter.ToUInt32(m.RESPONSE, 11);
                flash_max_page_num = BitConverter.ToUInt32(m.RESPONSE, 15);
                flash_min_page_size = BitConverter.ToUInt32(m.RESPONSE, 19);
                flash_max_page_size = BitConverter.ToUInt32(m.RESPONSE, 23);
                flash_address = BitConverter.ToUInt32(m.RESPONSE, 27);
                flash_application_size = BitConverter.ToUInt32(m.RESPONSE, 31);
                flash_application_address = BitConverter.ToUInt32(m.RESPONSE, 35);
                return true; 
            }
            return false;
        }
        //############################################################################
        public bool GetInfo(int page)
        {
            // Sends page as four bytes; the reply is not parsed here and stays in m.RESPONSE for
            // the caller.
            if (m.Fmd(0x00, new byte[] { 0x01 }, BitConverter.GetBytes(page)))
            {
                return true;
            }
            return false;
        }
        //############################################################################
        public bool GetInfo(UInt32 address, int size)                                       // 2018_03_14
        {
            // Payload is address followed by size, packed by Mx5Bytes; BurnFlash reads the last
            // four bytes of the reply as the CRC of that range.
            Mx5Bytes temp = new Mx5Bytes();
            temp.asm(address);
            temp.asm(size);
            if (m.Fmd(0x00, new byte[] { 0x02 }, temp.BYTES))
            {
                return true;
            }
            return false;
        }
        //############################################################################
        public bool WritePage(int offset, byte[] data)
        {
            // offset is the position of this chunk inside the page being assembled, sent as four
            // bytes ahead of the data.
            if (m.Fmd(0x01, BitConverter.GetBytes(offset), data))
            {
                return true;
            }
            return false;
        }
        //############################################################################
        public bool BurnPage(UInt32 address, int offset, int size)
        {
            // The address goes in the header array, offset and size in the payload; the two
            // shorter overloads below fill in offset 0 where it is omitted and size 1024.
            Mx5Bytes temp = new Mx5Bytes();
            temp.asm(offset);
            temp.asm(size);
            if (m.Fmd(0x02, BitConverter.GetBytes(address), temp.BYTES))
            {
                return true;
            }
            return false;
        }
        //############################################################################
        //                                                               WAS:            NOW:
        public bool BurnPage(UInt32 address, int offset) { return BurnPage(address, offset, 1024); }   // 2015-06-09    256             1024
        public bool BurnPage(UInt32 address) { return BurnPage(address, 0, 1024); }                     // 2015-06-09    256             1024
        //############################################################################
        public bool BurnFlash(UInt32 Address, byte[] Data)
        {
            // Refreshes the layout fields; without it the range checks below would use stale or
            // zero values.
            if (!GetInfo()) // get master information
            { 
                return false;
            }
            //........................................................................
            if (Address < flash_application_address)
            {
                return false;
            }
            //........................................................................
            if (Address + Data.Length > flash_application_address + flash_application_size)
            {
                return false;
            }
            //........................................................................
            int Offset = 0;
            while (Offset < Data.Length)
            {
                int nextPageSize;
                // Each page is flash_min_page_size bytes except the last, which takes the
                // remainder: 600 bytes with a 256-byte page give pages of 256, 256 and 88.
                if (Data.Length - Offset < flash_min_page_size)
                {
                    nextPageSize = Data.Length - Offset;
                }
                else
                {
                    nextPageSize = (int)flash_min_page_size;
                }
                for (int i = 0; i < nextPageSize; )
                {
                    int PacketSize;
                    // Chunks are at most 32 bytes, so an 88-byte page is sent as 32, 32 and 24
                    // bytes at in-page offsets 0, 32 and 64.
                    if (nextPageSize - i < 32)
                    {
                        PacketSize = nextPageSize - i;
                    }
                    else
                    {
                        PacketSize = 32;
                    }

                    byte[]oPacketData = new byte[PacketSize];
                    Array.Copy(Data, Offset + i, oPacketData, 0, oPacketData.Length);
                    if (!WritePage(i, oPacketData))
                    {
                        return false;
                    }
                    i += PacketSize;
                }
                //2017_01_18
                if (!BurnPage((UInt32)(Address + Offset), 0, nextPageSize))
                {
                    return false;
                }
                Offset += nextPageSize;
            }

            //........................................................................
            UInt32 crc = Mx5CRC32.CRC32(Data);
            if (!GetInfo(Address, Data.Length)) { return false; }
            UInt32 READ_APP_CRC = BitConverter.ToUInt32(m.RESPONSE, m.RESPONSE.Length - 4);
            if (crc == READ_APP_CRC)
            {
                return true;
            }
            return false;
            //........................................................................
        }
        //############################################################################
        public bool DecryptFlash(UInt32 Address, UInt32 Offset, int Size, Mx5TDesCertificate Cert)
        {
            // 12-byte header: address, offset and size, each four bytes in machine byte order.
            byte[] Data = new byte[12];
            Array.Copy(BitConverter.GetBytes(Address), 0, Data, 0, 4);
            Array.Copy(BitConverter.GetBytes(Offset), 0, Data, 4, 4);
            Array.Copy(BitConverter.GetBytes(Size), 0, Data, 8, 4);

            // Exactly 41 bytes of the certificate are sent; Array.Copy throws if CERTIFICATE is
            // shorter, and bytes beyond 41 are ignored.
            byte[] oCert = new byte[41];
            Array.Copy(Cert.CERTIFICATE, oCert, oCert.Length);

            if (m.Fmd(0x03, Data, oCert))
            {
                return true;
            }
            return false;
        }
        //############################################################################
    }
}
