/*
 * Holds a Triple DES key and IV pair and converts it to and from a 32-byte form with the IV first
 * and the 24-byte key after it. The two-array constructor and the setters keep the given arrays by
 * reference, so later changes the caller makes to those arrays show up here. Lengths are not
 * checked, so callers must pass 8 and 24 bytes.
 */
using System;

namespace DraveDor.Mx5Security
{
    public class Mx5TripleDESKey
    {
        public const String MX5TDES_KEY_ERR = "Mx5TripleDES KEY must be 24 bytes only.";
        public const String MX5TDES_IV_ERR = "Mx5TripleDES IV must be 8 bytes only.";
        public const String MX5TDES_IV_KEY_ERR = "Mx5TripleDES IV and KEY pair must be 32 bytes only.";

        public const Int32 MX5TDES_KEY_SIZE = 24;
        public const Int32 MX5TDES_IV_SIZE   = 8;
        public const Int32 MX5TDES_IV_KEY_SIZE = 32;

        private Byte[] key;
        private Byte[] iv;

        public Mx5TripleDESKey()
        {
            this.key = new Byte[24];
            this.iv = new Byte[8];
        }

        public Mx5TripleDESKey(Byte[] iv, Byte[] key)
        {
            this.iv = iv;
            this.key = key;
        }

        /// <summary>
        /// Splits a 32-byte block: bytes 0 to 7 become the IV and bytes 8 to 31 the key, both
        /// copied into new arrays.
        /// </summary>
        public Mx5TripleDESKey(Byte[] iv_key)
        {
            this.iv = new Byte[8];
            Array.Copy(iv_key, 0, this.iv, 0, 8);
            this.key = new Byte[24];
            Array.Copy(iv_key, 8, this.key, 0, 24);
        }

        public Byte[] IV
        { 
            get
            {
                return iv;
            }

            set
            {
                iv = value;
            }
        }

        public Byte[] KEY
        {
            get
            {
                return key;
            }

            set
            {
                key = value;
            }

        }


        public void SetKey(Byte[] key)
        {
            this.key = key;
        }  

        public Byte[] GetKey()
        {
            return key;
        }
        

        public void SetIV(Byte[] iv)
        {
            this.iv = iv;
        }


        public Byte[] GetIV()
        {
            return iv;
        }

        /// <summary>
        /// Needs an 8-byte IV and a 24-byte key in place; the result is a fresh array.
        /// </summary>
        public Byte[] GetBytes()
        {
            Byte[] bytes = new Byte[32];
            Array.Copy(iv, bytes, 8);
            Array.Copy(key, 0, bytes, 8, 24);
            return bytes;
        }
    }
}
