/*
 * Builds and parses issuer-signed Triple DES certificates. Create encrypts a user key under an
 * issuer key into a 33-byte certificate. CreateEx appends the user's IV and key to make 65 bytes.
 * The byte-array constructor reads that 65-byte layout back into an issuer byte and two key
 * objects.
 */
using System;
using System.Text;

namespace DraveDor.Mx5Security
{
    public class Mx5TripleDESCertificate
    {
        byte issuer;
        Mx5TripleDESKey issuerKey;
        Mx5TripleDESKey userKey;

        public Mx5TripleDESCertificate(byte issuer, Mx5TripleDESKey issuerKey, Mx5TripleDESKey userKey)
        {
            this.issuer = issuer;
            this.issuerKey = issuerKey;
            this.userKey = userKey;
        }

        /// <summary>
        /// Layout: byte 0 is the issuer, 1 to 8 the issuer IV, and 9 to 32 the encrypted user key,
        /// stored here as the issuer key's key. Then 33 to 40 hold the user IV and 41 to 64 the
        /// user key. Shorter input throws.
        /// </summary>
        public Mx5TripleDESCertificate(byte[] certificate)
        {
            issuer = certificate[0];
            byte[] issuer_issuerKey = new byte[8];
            Array.Copy(certificate, 1, issuer_issuerKey, 0, 8);
            byte[] issuer_userKey = new byte[24];
            Array.Copy( certificate, 9, issuer_userKey, 0, 24);
            issuerKey = new Mx5TripleDESKey(issuer_issuerKey, issuer_userKey);

            issuer_issuerKey = new byte[8];
            Array.Copy(certificate, 33, issuer_issuerKey, 0, 8);
            issuer_userKey = new byte[24];
            Array.Copy(certificate, 41, issuer_userKey, 0, 24);
            userKey = new Mx5TripleDESKey(issuer_issuerKey, issuer_userKey);
        }

        public byte[] GetBytes()
        {
            Mx5Bytes bytes = new Mx5Bytes();
            bytes.asm(issuer);
            bytes.asm(issuerKey.GetBytes());
            bytes.asm(userKey.GetBytes());
            return bytes.BYTES;
        }

        public static byte[] Create(byte issuer, Mx5TripleDESKey issuerKey, Mx5TripleDESKey userKey)
        {
            // One instance encrypts the three 8-byte thirds in order, so they form one CBC chain
            // from the issuer IV and must be decrypted in the same order.
            Mx5TripleDES mx5TDES = new Mx5TripleDES(issuerKey);
            
            byte[] key1 = new byte[8];
            Array.Copy(userKey.KEY, 0, key1, 0, 8);
            key1 = mx5TDES.Encrypt(key1);

            byte[] key2 = new byte[8];
            Array.Copy(userKey.KEY, 8, key2, 0, 8);
            key2 = mx5TDES.Encrypt(key2);

            byte[] key3 = new byte[8];
            Array.Copy(userKey.KEY, 16, key3, 0, 8);
            key3 = mx5TDES.Encrypt(key3);


            // 33 bytes: the issuer, the issuer IV, then the three encrypted thirds at 9, 17 and
            // 25.
            byte[] cert = new byte[33];
            cert[0] = issuer;
            Array.Copy(issuerKey.IV, 0, cert, 1, 8);
            Array.Copy(key1, 0, cert, 9, 8);
            Array.Copy(key2, 0, cert, 17, 8);
            Array.Copy(key3, 0, cert, 25, 8);

            return cert;
        }

        public static byte[] CreateEx(byte issuer, Mx5TripleDESKey issuerKey, Mx5TripleDESKey userKey)
        {
            byte[] cert = Mx5TripleDESCertificate.Create(issuer, issuerKey, userKey);
            // 65 bytes: the certificate followed by the user's 8-byte IV and 24-byte key as
            // returned by GetBytes.
            byte[] src = new byte[33 + 32];
            Array.Copy(cert, src, cert.Length);
            Array.Copy(userKey.GetBytes(), 0, src, cert.Length, userKey.GetBytes().Length);
            return src;
        }
    }
}
