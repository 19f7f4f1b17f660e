/*
 * Builds and parses byte certificates that bind an issuer byte to an issuer key and a user key.
 * Create encrypts the user's 24-byte key under the issuer key and prepends the issuer byte and
 * issuer IV, and CreateEx appends the user's plain IV and key to that. GetBytes and the byte-array
 * constructor write and read a 65-byte form: the issuer byte followed by two IV/key pairs.
 */
using System;
using System.Text;

namespace DraveDor.Mx5Security
{
    public class Mx5TripleDESCertificate
    {
        Byte issuer;
        Mx5TripleDESKey issuerKey;
        Mx5TripleDESKey userKey;
        
        public Mx5TripleDESCertificate(Byte issuer, Mx5TripleDESKey issuerKey, Mx5TripleDESKey userKey)
        {
           this.issuer = issuer;
           this.issuerKey = issuerKey;
           this.userKey = userKey;
        }


        /// <summary>
        /// Reads offsets 1 and 9 as the first IV and key, and 33 and 41 as the second, the same
        /// order GetBytes writes; the array needs at least 65 bytes.
        /// </summary>
        public Mx5TripleDESCertificate(Byte[] certificate)
        {
            this.issuer = certificate[0];

            Byte[] iv = new Byte[8];
            Array.Copy(certificate, 1, iv, 0, 8);
            Byte[] key = new Byte[24];
            Array.Copy(certificate, 9, key, 0, 24);
            this.issuerKey = new Mx5TripleDESKey(iv, key);

            iv = new Byte[8];
            Array.Copy(certificate, 33, iv, 0, 8);
            key = new Byte[24];
            Array.Copy(certificate, 41, key, 0, 24);
            this.userKey = new Mx5TripleDESKey(iv, key);
        }

        public Byte[] GetBytes()
        {
            Mx5Bytes bytes = new Mx5Bytes();
            bytes.asm(this.issuer);
            bytes.asm(this.issuerKey.GetBytes());
            bytes.asm(this.userKey.GetBytes());
            return bytes.BYTES;
        }


        public static Byte[] Create(Byte issuer, Mx5TripleDESKey issuerKey, Mx5TripleDESKey userKey)
        {
            Byte[] data;
            // One Mx5TripleDES instance encrypts all three 8-byte pieces, so CBC chaining runs
            // across them and the 24 bytes come out as a single chain under the issuer IV.
            Mx5TripleDES des = new Mx5TripleDES(issuerKey);

            data = new Byte[8];
            Array.Copy( userKey.KEY, 0, data, 0, 8 );
            Byte[] key = des.Encrypt(data);

            data = new Byte[8];
            Array.Copy(userKey.KEY, 8, data, 0, 8);
            Byte[] key1 = des.Encrypt(data);

            data = new Byte[8];
            Array.Copy(userKey.KEY, 16, data, 0, 8);
            Byte[] key2 = des.Encrypt(data);

            // Layout: byte 0 is the issuer, 1 to 8 the issuer IV, and 9 to 32 the encrypted user
            // key, 33 bytes in all.
            Byte[] certificate = new Byte[33];
            certificate[0] = issuer;
            Array.Copy(issuerKey.IV, 0, certificate, 1, 8);
            Array.Copy(key, 0, certificate, 9, 8);
            Array.Copy(key1, 0, certificate, 17, 8);
            Array.Copy(key2, 0, certificate, 25, 8);
            return certificate;
        }

        public static Byte[] CreateEx(Byte issuer, Mx5TripleDESKey issuerKey, Mx5TripleDESKey userKey)
        {
            Byte[] data;
            Byte[] certificate = Create(issuer, issuerKey, userKey);
            // 33 + 24 + 8 = 65 bytes: the certificate followed by the user's 32-byte IV and key
            // from GetBytes.
            data = new Byte[33+24+8];
            Array.Copy(certificate, data, certificate.Length);
            Array.Copy(userKey.GetBytes(), 0, data, certificate.Length, userKey.GetBytes().Length);
            return data;
        }

    }
}
