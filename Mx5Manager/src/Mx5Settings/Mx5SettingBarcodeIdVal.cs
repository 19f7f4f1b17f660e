/*
 * Holds the first three bytes of a barcode configuration value: a 16-bit ID, which the
 * configuration exposes as CHAIN_ID, and one value byte, which it exposes as DELAY.
 */
using System;
using System.Text;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeIdVal
    {
        private UInt16 Id;
        private byte Val;

        public Mx5SettingBarcodeIdVal(byte[] IdVal)
        {
            // BitConverter uses machine byte order, so on a little-endian machine the bytes 01 54
            // 05 give ID 0x5401 and value 5; BYTES writes them back in the same order.
            Id = BitConverter.ToUInt16(IdVal, 0);
            Val = IdVal[2];
        }

        public Mx5SettingBarcodeIdVal(UInt16 Id, byte Val)
        {
            this.Id = Id;
            this.Val = Val;
        }

        public UInt16 ID 
        {
            get { return this.Id; }
        }

        public byte VAL 
        {
            get { return this.Val; }
            set { this.Val = value; }
        }

        public byte[] BYTES
        {
            get
            {
                byte[] Bytes = new byte[3];
                Array.Copy(BitConverter.GetBytes(Id),Bytes,2);
                Bytes[2] = Val;

                return Bytes;
            }
        }
    }
}
