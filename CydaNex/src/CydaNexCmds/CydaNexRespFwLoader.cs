namespace CydaNex.CydaNexCmds
{
    public class CydaNexRespFwLoader : CydaNexResp
    {
        private byte[] Resp;

        public CydaNexRespFwLoader()
        {
            Resp = new byte[0];
        }

        public CydaNexRespFwLoader(byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override byte[] GetResp()
        {
            return Resp;
        }
    }
}
