using System;

namespace DraveDor.Mx5Security
{
    public class Mx5TripleDESKey
    {
        public const string MX5TDES_KEY_ERR = "Mx5TripleDES KEY must be 24 bytes only.";
        public const string MX5TDES_IV_ERR = "Mx5TripleDES IV must be 8 bytes only.";
        public const string MX5TDES_IV_KEY_ERR = "Mx5TripleDES IV and KEY pair must be 32 bytes only.";
        public const int MX5TDES_KEY_SIZE = 24;
        public const int MX5TDES_IV_SIZE = 8;
        public const int MX5TDES_IV_KEY_SIZE = 32;

       
        byte[] key;
        byte[] iv;

        /// <summary>
        /// creates default values for IV and KEY
        /// </summary>
        public Mx5TripleDESKey()
        {
            key = new byte[MX5TDES_KEY_SIZE];
            iv = new byte[MX5TDES_IV_SIZE];
        }
        /// <summary>
        /// Set the values of IV and KEY
        /// </summary>
        /// <param name="iv">IV value</param>
        /// <param name="key">KEY value</param>
        public Mx5TripleDESKey(byte[] iv, byte[] key)
        {
            this.iv = iv;
            this.key = key;
        }
        /// <summary>
        /// Set the values of IV AND KEY using IV AND KEY packet
        /// </summary>
        /// <param name="iv_key">IV AND KEY packet</param>
        public Mx5TripleDESKey(byte[] iv_key)
        {
            iv = new byte[MX5TDES_IV_SIZE];
            Array.Copy(iv_key, 0, iv, 0, MX5TDES_IV_SIZE);
            key = new byte[MX5TDES_KEY_SIZE];
            Array.Copy(iv_key, MX5TDES_IV_SIZE, key, 0, MX5TDES_KEY_SIZE);

        }

        /// <summary>
        /// gets/sets the IV value
        /// </summary>
        public byte[] IV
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

        /// <summary>
        /// gets/sets the KEY value
        /// </summary>
        public byte[] KEY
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

        /// <summary>
        /// Set the KEY byte array
        /// </summary>
        /// <param name="key">KEY value</param>
        public void SetKey(byte[] key)
        {
            this.key = key;
        }

        /// <summary>
        /// Get the KEY byte array
        /// </summary>
        /// <returns>KEY byte array</returns>
        public byte[] GetKey()
        {
            return key;
        }

        /// <summary>
        /// Set the IV byte array
        /// </summary>
        /// <param name="iv">IV value</param>
        public void SetIV(byte[] iv)
        {
            this.iv = iv;
        }

        /// <summary>
        /// Get the IV byte array
        /// </summary>
        /// <returns>IV byte array</returns>
        public byte[] GetIV()
        {
            return iv;
        }

        /// <summary>
        /// Get the IV and KEY packet
        /// </summary>
        /// <returns>returns IV and KEY packet (32 bytes)</returns>
        public byte[] GetBytes()
        {
            byte[] ivKey = new byte[MX5TDES_IV_KEY_SIZE];

            Array.Copy(iv, ivKey, 8);
            Array.Copy(key, 0, ivKey, 8, MX5TDES_KEY_SIZE);

            return ivKey;
        }
    }
}
