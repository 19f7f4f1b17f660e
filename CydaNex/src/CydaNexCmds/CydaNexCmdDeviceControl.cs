/*
 * A command that posts one empty device-control response to the server and then reports itself
 * idle.
 */
using DraveDor;
using DraveDor.Mx5Transport;
using DraveDor.Mx5Profile;
using DraveDor.Mx5ErrCode;
using DraveDor.Mx5Security;
using DraveDor.Mx5Crypt;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdDeviceControl : CydaNexCmd
    {
        private string Cmd;
        private string Param;

        public CydaNexCmdDeviceControl(string Cmd, string Param)
        {
            this.Cmd = Cmd;
            this.Param = Param;
        }

        public override void Proc()
        {
            IsRunning = true;
            // Runs at most once; a stop requested before Proc starts means no response is posted
            // at all.
            while (!stopFlag)
            {
                Server.SetResp(new CydaNexRespDeviceControl());
                break;
            }
            IsRunning = false;
        }
    }
}
