/*
 * Wraps .NET Triple DES in CBC mode with zero padding for work on 8-byte blocks. Each instance
 * builds one encryptor and one decryptor from the same key and IV, either random or taken from an
 * Mx5TripleDESKey, and reuses them. Because the transforms are reused, CBC chaining carries over
 * from one call to the next. The buffer overloads split data into 8-byte blocks and call the
 * single-block methods in order. The constructors and single-block methods write errors to the
 * console instead of throwing.
 */
using System;
using System.Security.Cryptography;

namespace DraveDor.Mx5Security
{
    public class Mx5TripleDES
    {

        const string errorMessage = "Mx5TripleDES data is 8 bytes only.";

        Mx5TripleDESKey key;

        /// <summary>
        /// A random key and IV are generated and copied into key, so the decryptor gets the same
        /// pair. Nothing in this class exposes key, so the pair cannot be read back out.
        /// </summary>
        public Mx5TripleDES()
        {
            try
            {
                key = new Mx5TripleDESKey();
                encryptionServiceProvider = new TripleDESCryptoServiceProvider();
                encryptionServiceProvider.GenerateKey();
                encryptionServiceProvider.GenerateIV();
                encryptionServiceProvider.Mode = CipherMode.CBC;
                encryptionServiceProvider.Padding = PaddingMode.Zeros;
                encryptionTransform = encryptionServiceProvider.CreateEncryptor();
                key.SetKey(encryptionServiceProvider.Key);
                key.SetIV(encryptionServiceProvider.IV);

                decryptionServiceProvider = new TripleDESCryptoServiceProvider();
                decryptionServiceProvider.Key = key.GetKey();
                decryptionServiceProvider.IV = key.GetIV();
                decryptionServiceProvider.Mode = CipherMode.CBC;
                decryptionServiceProvider.Padding = PaddingMode.Zeros;
                decryptionTransform = decryptionServiceProvider.CreateDecryptor();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public Mx5TripleDES(Mx5TripleDESKey key)
        {
            try
            {
                encryptionServiceProvider = new TripleDESCryptoServiceProvider();
                encryptionServiceProvider.Key = key.GetKey();
                encryptionServiceProvider.IV = key.GetIV();
                encryptionServiceProvider.Mode = CipherMode.CBC;
                encryptionServiceProvider.Padding = PaddingMode.Zeros;
                encryptionTransform = encryptionServiceProvider.CreateEncryptor();

                decryptionServiceProvider = new TripleDESCryptoServiceProvider();
                decryptionServiceProvider.Key = key.GetKey();
                decryptionServiceProvider.IV = key.GetIV();
                decryptionServiceProvider.Mode = CipherMode.CBC;
                decryptionServiceProvider.Padding = PaddingMode.Zeros;
                decryptionTransform = decryptionServiceProvider.CreateDecryptor();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Clears both providers on finalization. A failed constructor can leave them null, and the
        /// catch absorbs the resulting exception.
        /// </summary>
        ~Mx5TripleDES()
        {
            try
            {
                encryptionServiceProvider.Clear();
                decryptionServiceProvider.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        ICryptoTransform encryptionTransform;
        TripleDESCryptoServiceProvider encryptionServiceProvider;
        ICryptoTransform decryptionTransform;
        TripleDESCryptoServiceProvider decryptionServiceProvider;
        public byte[] Encrypt(byte[] data)
        {
            byte[] transformedByteBlock = new byte[8];
            try
            {
                // Only the first 8 bytes of data are used. Each block is chained on the previous
                // ciphertext, so decryption must see the same blocks in the same order, from a new
                // instance with this key and IV.
                encryptionTransform.TransformBlock(data, 0, 8, transformedByteBlock, 0);
                return transformedByteBlock;
            }
            catch (Exception e )
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public byte[] Encrypt(byte[] src, int offset, int size)
        {
            int packetNum;
            // Rounds size up to whole blocks and zero-fills the tail. Example: size 13 gives (13 /
            // 8 + 1) * 8 = 16, and size 16 stays 16.
            if (size % 8 == 0)
            {
                packetNum = size;
            }
            else
                packetNum = (size / 8 + 1) * 8;

            byte[] result = new byte[packetNum];
            Array.Copy(src, offset, result, 0, size);

            for (int i = 0; i < packetNum; i += 8)
            {
                byte[] input = new byte[8];
                Array.Copy(result, i, input, 0, 8);
                input = Encrypt(input);
                Array.Copy(input, 0, result, i, 8);
            }
            return result;
        }

        public byte[] Decrypt(byte[] data)
        {
            byte[] transformedByteBlock = new byte[8];
            try
            {
                decryptionTransform.TransformBlock(data, 0, 8, transformedByteBlock, 0);
                return transformedByteBlock;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public byte[] Decrypt(byte[] src, int offset, int size)
        {
            // Each step copies 8 bytes, so size needs to be a multiple of 8. Any zero fill added
            // by Encrypt is kept in the output.
            byte[] result = new byte[size];

            for (int i = 0; i < size; i += 8)
            {
                byte[] input = new byte[8];
                Array.Copy(src, offset + i, input, 0, 8);
                input = Decrypt(input);
                Array.Copy(input, 0, result, i, 8);
            }
            return result;

        }

        public void test()
        {
            int x = 0;
            Random r = new Random();
            while (true)
            {
                byte[] data = new byte[8];
                r.NextBytes(data);
                byte[] encrypted = Encrypt(data);
                byte[] decrypted = Decrypt(encrypted);
                x++;
            }
        }
    }
}
