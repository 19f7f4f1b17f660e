/*
 * Runs an encrypted command exchange with a device through a protocol master. StartSession sends
 * the certificate and IV, each Session call encrypts a command, sends it and decrypts the reply,
 * and StopSession ends the exchange. The cipher uses the certificate's KEY bytes with the IV the
 * caller supplies. Its CBC state carries over between Session calls, so calls must follow the
 * order in which the device sees them.
 */
using System;

namespace DraveDor
{
    // SECURITY SESSION
    //  
    // DEVICE <--------------------------------> Mx5TDESSession <-----------------------------------> APPLICATION
    // security session protocol                                  security session command (DATA only)
    //
    public class Mx5TDesSession
    {
        #region Mx5TDESSession Implementation

        private DraveDor.Mx5Protocol.Mx5Bl3Master Master;
        private DraveDor.Mx5Security.Mx5TDesCertificate Cert;
        private DraveDor.Mx5Security.Mx5TripleDESKey TDesKey;
        
        private DraveDor.Mx5Security.Mx5TripleDES TDes;

        public Mx5TDesSession(DraveDor.Mx5Protocol.Mx5Bl3Master Master, DraveDor.Mx5Security.Mx5TDesCertificate Cert, Byte[] IV)
        {
            this.Master = Master;
            this.Cert = Cert;

            this.TDesKey = new DraveDor.Mx5Security.Mx5TripleDESKey(IV, this.Cert.KEY);
            this.TDes = new DraveDor.Mx5Security.Mx5TripleDES(this.TDesKey);
        }

        public Boolean StartSession()
        {
            if (this.Master.StartSecuritySession(this.Cert, TDesKey.IV))
            {
                return true;
            }
            return false;
        }

        public Byte[] Session(Byte[] cmd)
        {
            // The command is zero-padded to a multiple of 8 before encryption, so the device
            // receives at least 8 bytes even for a shorter command.
            Byte[] en_cmd = TDes.Encrypt(cmd, 0, cmd.Length);
            if( this.Master.SecuritySession( en_cmd ) )
            {
                // The reply's first byte is skipped, and the rest must be whole 8-byte blocks or
                // the result is null.
                if( ( this.Master.RESPONSE.Length - 1 ) % 8 != 0 )
                {
                    return null;
                }
                return TDes.Decrypt( this.Master.RESPONSE, 1, this.Master.RESPONSE.Length - 1 );
            }
            return null;
        }

        public Boolean StopSession()
        {
            if (this.Master.EndSecuritySession())
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
