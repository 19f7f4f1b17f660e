/*
 * Holds certificate bytes that have been cut out of a firmware package, and returns the same array
 * it was given.
 */
namespace Mx5Manager.Mx5FMD
{
    public class Mx5FmdFileCertificate
    {
        private byte[] cert;

        public Mx5FmdFileCertificate(byte[] cert)
        {
            this.cert = cert;
        }

        public byte[] CERT
        {
            get { return cert; }
        }
    }
}
