/*
 * Abstract base holding a named certificate: a name, a description text and the raw certificate
 * bytes, each with public get and set access.
 */
namespace DraveDor.Mx5Security
{
    public abstract class Mx5Certificate
    {
        string name = ""; // cert name
        string text = ""; // desc
        byte[] certificate; //cert value

        /// <summary>
        /// Name and text start empty and the certificate bytes start null. Subclasses choose which
        /// of these they supply through the protected constructors.
        /// </summary>
        public Mx5Certificate()
        {
            certificate = null;
        }

        protected Mx5Certificate(byte[] certificate)
        {
            this.certificate = certificate;
        }

        protected Mx5Certificate(string name)
        {
            this.name = name;
            certificate = null;
        }

        protected Mx5Certificate(string name, byte[] certificate)
        {
            this.name = name;
            this.certificate = certificate;
        }

        public string NAME
        {
            set
            {
                name = value;
            }
            get
            {
                return name;
            }
        }

        public string TEXT
        {
            set
            {
                text = value;
            }
            get
            {
                return text;
            }
        }

        public byte[] CERTIFICATE
        {
            set
            {
                certificate = value;
            }
            get
            {
                return certificate;
            }
        }
    }
}
