using System;

namespace DraveDor.Mx5Security
{
    /// <summary>
    /// Certificate containing a secret certificate file for builders
    /// </summary>
    public class Mx5TDesCertificate : Mx5Certificate
    {
        public const int MX5TDES_KEY_ISUER_SIZE = 1;
        public const int MX5TDES_KEY_IV_SIZE = 8;
        public const int MX5TDES_KEY_SIZE = 24;
        public const int MX5TDES_CERTIFICATE_SIZE = 33;
        public const int MX5TDES_CERTIFICATE_FILE_SIZE = 57;

        /// <summary>
        /// Creates a new instance of Mx5TDesCertificate
        /// </summary>
        public Mx5TDesCertificate()
            : base()
        {
        }

        /// <summary>
        /// Creates a new instance of Mx5TDesCertificate with a name
        /// </summary>
        public Mx5TDesCertificate(string name)
            : base(name)
        { }

        /// <summary>
        /// Creates a new instance of Mx5TDesCertificate with a certificate
        /// </summary>
        public Mx5TDesCertificate(byte[] certificate)
            : base(certificate)
        { }

        /// <summary>
        /// Creates a new instance of Mx5TDesCertificate with a name and certificate
        /// </summary>
        public Mx5TDesCertificate(string name, byte[] certificate)
            : base(name, certificate)
        { }

        /// <summary>
        /// returns issuer of certificate
        /// </summary>
        public byte ISSUER
        {
            get
            {
                return GetISSUER();
            }
        }

        /// <summary>
        /// returns issuer's corresponding IV
        /// </summary>
        public byte[] IV
        {
            get
            {
                return GetIV();
            }
        }
        /// <summary>
        /// Returns the 3-DES key
        /// </summary>
        public byte[] CERT
        {
            get
            {
                return GetCERT();
            }
        }

        public byte[] KEY
        {
            get
            {
                return GetKEY();
            }
        }

        private byte GetISSUER()
        {
            return CERTIFICATE[0];
        }

        private byte[] GetIV()
        {
            byte[] cert = new byte[8];
            Array.Copy(CERTIFICATE, 1, cert, 0, 8);
            return cert;
        }

        private byte[] GetCERT()
        {
            byte[] key = new byte[MX5TDES_KEY_SIZE];
            Array.Copy(CERTIFICATE, 9, key, 0, MX5TDES_KEY_SIZE);
            return key;
        }

        private byte[] GetKEY()
        {
            byte[] key = new byte[MX5TDES_KEY_SIZE];
            Array.Copy(CERTIFICATE, 33, key, 0, MX5TDES_KEY_SIZE);
            return key;
        }

        public byte[] GetUserKey()
        {
            byte[] userKey = new byte[MX5TDES_KEY_SIZE];
            Array.Copy(CERTIFICATE, (MX5TDES_CERTIFICATE_SIZE), userKey, 0, MX5TDES_KEY_SIZE);
            return userKey;
        }

        public byte[] GetCertificate()
        {
            byte[] cert = new byte[MX5TDES_CERTIFICATE_SIZE];
            Array.Copy(CERTIFICATE, cert, MX5TDES_CERTIFICATE_SIZE);
            return cert;
        }

        public byte[] CreateCertificateFile(byte issuer, byte[] key_file, byte[] key)
        {
            byte[] certificate = new byte[MX5TDES_CERTIFICATE_SIZE];
            Array.Copy(CERTIFICATE, certificate, MX5TDES_CERTIFICATE_SIZE);
            return certificate;
        }

        public string GetReport()
        {
            return NAME + "received ...";
        }
    }
}
