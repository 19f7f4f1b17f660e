/*
 * Exposes a fixed byte layout, held in the base class's CERTIFICATE array, as typed slices: byte 0
 * is an issuer byte, bytes 1 to 8 an IV, bytes 9 to 32 a 24-byte block, and bytes 33 to 56 a
 * second 24-byte key. The public properties delegate to private getters. Each array getter copies
 * into a new array, so callers can change the result without touching the stored certificate.
 * Reading a slice needs CERTIFICATE to reach that slice's end, which is 57 bytes for KEY.
 */
using System;

namespace DraveDor.Mx5Security
{
    public class Mx5TDesCertificate : Mx5Certificate
    {
        public const Int32 MX5TDES_KEY_ISUER_SIZE = 1;
        public const Int32 MX5TDES_KEY_IV_SIZE = 8;
        public const Int32 MX5TDES_KEY_SIZE = 24;
        /// <summary>
        /// Worked out, 1 + 8 + 24 = 33 bytes for the issuer byte, IV and 24-byte block, and the
        /// file size adds another 24-byte key for 57.
        /// </summary>
        public const Int32 MX5TDES_CERTIFICATE_SIZE = 1 + MX5TDES_KEY_IV_SIZE + MX5TDES_KEY_SIZE;
        public const Int32 MX5TDES_CERTIFICATE_FILE_SIZE = MX5TDES_CERTIFICATE_SIZE + MX5TDES_KEY_SIZE;

        public Mx5TDesCertificate()
            : base()
        {
        }

        public Mx5TDesCertificate(String name)
            : base(name)
        {
        }

        public Mx5TDesCertificate(Byte[] certificate)
            : base(certificate)
        {
        }

        public Mx5TDesCertificate(String name, Byte[] certificate)
            : base(name, certificate)
        {
        }

        public Byte ISSUER
        {
            get
            {
                return GetISSUER();
            }
        }

        public Byte[] IV
        {
            get
            {
                return GetIV();
            }
        }

        public Byte[] CERT
        {
            get
            {
                return GetCERT();
            }
        }

        public Byte[] KEY
        {
            get
            {
                return GetKEY();
            }
        }
   
        private Byte GetISSUER()
        {
            return this.CERTIFICATE[0];
        }

        private Byte[] GetIV()
        {
            Byte[] bytes = new Byte[MX5TDES_KEY_IV_SIZE];
            Array.Copy(this.CERTIFICATE, 1, bytes, 0, MX5TDES_KEY_IV_SIZE);
            return bytes;
        }

        private Byte[] GetCERT()
        {
            Byte[] bytes = new Byte[MX5TDES_KEY_SIZE];
            Array.Copy(this.CERTIFICATE, 1 + MX5TDES_KEY_IV_SIZE, bytes, 0, MX5TDES_KEY_SIZE);
            return bytes;
        }

        private Byte[] GetKEY()
        {
            Byte[] bytes = new Byte[MX5TDES_KEY_SIZE];
            // Starts at offset 33, right after the 33-byte certificate part, and GetUserKey below
            // reads the same bytes.
            Array.Copy(this.CERTIFICATE, MX5TDES_CERTIFICATE_SIZE, bytes, 0, MX5TDES_KEY_SIZE);
            return bytes;
        }

        public Byte[] GetUserKey()
        {
            Byte[] bytes = new Byte[MX5TDES_KEY_SIZE];
            Array.Copy(this.CERTIFICATE, MX5TDES_CERTIFICATE_SIZE, bytes, 0, MX5TDES_KEY_SIZE);
            return bytes;
        }

        public Byte[] GetCertificate()
        {
            Byte[] bytes = new Byte[MX5TDES_CERTIFICATE_SIZE];
            // Copies only the first 33 bytes, dropping the trailing key of the 57-byte file form.
            Array.Copy(this.CERTIFICATE, bytes, MX5TDES_CERTIFICATE_SIZE);
            return bytes;
        }

        public Byte[] CreateCertificateFile(Byte issuer, Byte[] key_file, Byte[] key)
        {
            Byte[] certificate = new Byte[MX5TDES_CERTIFICATE_SIZE];
            Array.Copy(this.CERTIFICATE, certificate, MX5TDES_CERTIFICATE_SIZE);
            return certificate;
        }

        public String GetReport()
        {
            return NAME + "received ...";
        }
    }
}
