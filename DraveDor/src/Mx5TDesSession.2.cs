/*
 * Wraps a Triple DES key over a master link. The key is built from the given IV and the
 * certificate's key; StartSession sends the certificate and IV, Session encrypts each command and
 * decrypts the reply, and StopSession ends the session. No session state is checked here, so the
 * order of calls rests with the caller.
 */
namespace DraveDor {
    /*
     * Mx5TDesSession Classes
     */
    public class Mx5TDesSession {
        Mx5Protocol.Mx5Bl3Master Master;
        Mx5Security.Mx5TDesCertificate Cert;
        Mx5Security.Mx5TripleDESKey TDesKey;
        Mx5Security.Mx5TripleDES TDes;
        
        public Mx5TDesSession ( Mx5Protocol.Mx5Bl3Master Master, Mx5Security.Mx5TDesCertificate Cert, byte[] IV ) {
            this.Master = Master;
            this.Cert = Cert;
            TDesKey = new Mx5Security.Mx5TripleDESKey( IV, Cert.KEY );
            TDes = new Mx5Security.Mx5TripleDES( TDesKey );
        }

        public bool StartSession( ) {
            if( Master.StartSecuritySession( Cert, TDesKey.IV ) ) {
                return true;
            }
            else {
                return false;
            }
        }
        public byte[] Session ( byte[] cmd ) {
            byte[] CipherData = TDes.Encrypt( cmd, 0, cmd.Length );
            if( Master.SecuritySession( CipherData ) ) {
                // The reply's first byte is skipped, and the rest must be whole 8-byte Triple DES
                // blocks, so a 17-byte reply decrypts 16 bytes while a 16-byte reply returns null.
                if( ( Master.RESPONSE.Length - 1 ) % 8 != 0 ) {
                    return null;
                }
                else {
                    return TDes.Decrypt( Master.RESPONSE, 1, Master.RESPONSE.Length - 1 );
                }
            }
            else {
                return null;
            }
        }
        public bool StopSession( ) {
            if( Master.EndSecuritySession( ) ) {
                return true;
            }
            else {
                return false;
            }
        }
    }
}
