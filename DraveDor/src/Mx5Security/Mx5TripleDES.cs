/*
 * Wraps two Triple DES transforms, one encrypting and one decrypting, both in CBC mode with zero
 * padding and built from the same key and IV, and processes data strictly in 8-byte blocks. The
 * single-block Encrypt and Decrypt call TransformBlock, and the range overloads split a buffer
 * into 8-byte blocks and feed them through those. A CBC transform keeps the last block as feedback
 * between TransformBlock calls, so each instance carries chaining state across calls, and the peer
 * must decrypt blocks in the order they were encrypted. Errors are printed to the console rather
 * than thrown.
 */
using System;
using System.Security.Cryptography;

namespace DraveDor.Mx5Security
{
    public class Mx5TripleDES
    {
        private const String errorMessage = "Mx5TripleDES data is 8 bytes only.";
        private Mx5TripleDESKey key;
        private TripleDESCryptoServiceProvider encryptionServiceProvider;
        private ICryptoTransform encryptionTransform;
        private TripleDESCryptoServiceProvider decryptionServiceProvider;
        private ICryptoTransform decryptionTransform;

        /// <summary>
        /// Generates a random key and IV and stores them in the key field, then builds the
        /// decryptor from those same arrays so both directions match; if anything throws, the
        /// message is printed and later fields stay null.
        /// </summary>
        public Mx5TripleDES()
        {
            try
            {
                this.key = new Mx5TripleDESKey();

                this.encryptionServiceProvider = new TripleDESCryptoServiceProvider();
                this.encryptionServiceProvider.GenerateKey();
                this.encryptionServiceProvider.GenerateIV();
                this.encryptionServiceProvider.Mode = CipherMode.CBC;
                this.encryptionServiceProvider.Padding = PaddingMode.Zeros;
                this.encryptionTransform = encryptionServiceProvider.CreateEncryptor();

                this.key.SetKey(this.encryptionServiceProvider.Key);
                this.key.SetIV(this.encryptionServiceProvider.IV);

                this.decryptionServiceProvider = new TripleDESCryptoServiceProvider();
                this.decryptionServiceProvider.Key = this.key.GetKey();
                this.decryptionServiceProvider.IV = this.key.GetIV();
                this.decryptionServiceProvider.Mode = CipherMode.CBC;
                this.decryptionServiceProvider.Padding = PaddingMode.Zeros;
                this.decryptionTransform = this.decryptionServiceProvider.CreateDecryptor();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }


        /// <summary>
        /// Uses the caller's key and IV for both directions; the key object is read but not kept.
        /// </summary>
        public Mx5TripleDES(Mx5TripleDESKey key)
        {
            
            try
            {
                this.encryptionServiceProvider = new TripleDESCryptoServiceProvider();
                this.encryptionServiceProvider.Key = key.GetKey();
                this.encryptionServiceProvider.IV = key.GetIV();
                this.encryptionServiceProvider.Mode = CipherMode.CBC;
                this.encryptionServiceProvider.Padding = PaddingMode.Zeros;
                this.encryptionTransform = encryptionServiceProvider.CreateEncryptor();


                this.decryptionServiceProvider = new TripleDESCryptoServiceProvider();
                this.decryptionServiceProvider.Key = key.GetKey();
                this.decryptionServiceProvider.IV = key.GetIV();
                this.decryptionServiceProvider.Mode = CipherMode.CBC;
                this.decryptionServiceProvider.Padding = PaddingMode.Zeros;
                this.decryptionTransform = this.decryptionServiceProvider.CreateDecryptor();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Clears both providers when the object is finalized; an exception, such as when a
        /// constructor failed and left a provider null, is only printed.
        /// </summary>
        ~Mx5TripleDES()
        {
            try
            {
                this.encryptionServiceProvider.Clear();
                this.decryptionServiceProvider.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Encrypts exactly the first 8 bytes of data as one block and returns a new 8-byte array,
        /// or returns null after printing the error.
        /// </summary>
        public Byte[] Encrypt(Byte[] data)
        {
            Byte[] en_data = new Byte[8];
            try
            {
                this.encryptionTransform.TransformBlock(data, 0, 8, en_data, 0);
                return en_data;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public Byte[] Encrypt(Byte[] src, Int32 offset, Int32 size)
        {
            Byte[] en_data;
            Int32 aligned_data;

            // Rounds size up to a multiple of 8: a size of 13 gives (13 / 8 + 1) * 8 = 16, and the
            // three extra bytes stay zero.
            if( size % 8 == 0 )
                aligned_data = size;
            else
                aligned_data = ( size / 8 + 1) * 8;

            en_data = new Byte[aligned_data];
            Array.Copy(src, offset, en_data, 0, size);

            // Encrypts in place block by block, so the output has the aligned length, not size.
            for (Int32 i = 0; i < aligned_data; i += 8)
            {
                Byte[] data = new Byte[8];
                Array.Copy(en_data, i, data, 0, 8);
                data = this.Encrypt(data);
                Array.Copy(data, 0, en_data, i, 8);
            }
            return en_data;
        }

        public Byte[] Decrypt(Byte[] data)
        {
            Byte[] de_data = new Byte[8];
            try
            {
                this.decryptionTransform.TransformBlock(data, 0, 8, de_data, 0);
                return de_data;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Expects size to be a multiple of 8, as Mx5TDesSession checks before calling; the output
        /// has the same length, and zero padding added on encryption is not removed.
        /// </summary>
        public Byte[] Decrypt(Byte[] src, Int32 offset, Int32 size)
        {
            Byte[] de_data = new Byte[size];

            for (Int32 i = 0; i < size; i += 8)
            {
                Byte[] data = new Byte[8];
                Array.Copy(src, offset + i, data, 0, 8);
                data = this.Decrypt(data);
                Array.Copy(data, 0, de_data, i, 8);
            }
            return de_data;
        }

        public void test()
        {
            Int32 i = 0;
            Random r = new Random();
            while (true)
            {
                Byte[] data = new Byte[8];
                r.NextBytes(data);

                Byte[] e= this.Encrypt(data);
                Byte[] d= this.Decrypt(e);
                i++;
            }
        }
    }
}
