/*
 * A command that posts one empty browse response to the server and then reports itself idle.
 */
using DraveDor;
using DraveDor.Mx5Transport;
using DraveDor.Mx5PlockCrc;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdBrowse : CydaNexCmd
    {
        private string Cmd;
        private string Param;

        public CydaNexCmdBrowse()
        {
            Cmd = null;
            Param = null;
        }

        public CydaNexCmdBrowse(string Cmd, string Param)
        {
            this.Cmd = Cmd;
            this.Param = Param;
        }

        public override void Proc()
        {
            IsRunning = true;
            // The loop body runs at most once because of the break; if Stop came before Proc
            // started, no response is posted.
            while (stopFlag == false)
            {
                Server.SetResp(new CydaNexRespBrowse());
                break;
            }
            IsRunning = false;
        }
    }
}
