/*
 * Carries a byte payload back from a device-control command.
 */
namespace CydaNex.CydaNexCmds
{
    public class CydaNexRespDeviceControl : CydaNexResp
    {
        private byte[] Resp;

        /// <summary>
        /// The default payload is an empty array rather than null.
        /// </summary>
        public CydaNexRespDeviceControl()
        {
            Resp = new byte[0];
        }

        public CydaNexRespDeviceControl(byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override byte[] GetResp()
        {
            return Resp;
        }
    }
}
