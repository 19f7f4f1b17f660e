namespace CydaNex.CydaNexCmds
{
    public class CydaNexRespFmd : CydaNexResp
    {
        private byte[] Resp;

        public CydaNexRespFmd()
        {
            Resp = new byte[0];
        }

        public CydaNexRespFmd(byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override byte[] GetResp()
        {
            return Resp;
        }
    }
}
