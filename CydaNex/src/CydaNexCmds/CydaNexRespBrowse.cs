/*
 * Carries a byte payload back from a browse command.
 */
namespace CydaNex.CydaNexCmds
{
    public class CydaNexRespBrowse : CydaNexResp
    {
        private byte[] Resp;

        /// <summary>
        /// The default payload is an empty array rather than null.
        /// </summary>
        public CydaNexRespBrowse()
        {
            Resp = new byte[0];
        }

        public CydaNexRespBrowse(byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override byte[] GetResp()
        {
            return Resp;
        }
    }
}
