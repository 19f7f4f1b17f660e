/*
 * Carries a byte payload back from a save command.
 */
using DraveDor.Mx5Profile;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexRespSave : CydaNexResp
    {
        private byte[] Resp;

        /// <summary>
        /// The default payload is an empty array rather than null.
        /// </summary>
        public CydaNexRespSave()
        {
            Resp = new byte[0];
        }

        public CydaNexRespSave(byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override byte[] GetResp()
        {
            return Resp;
        }
    }
}
