/*
 * Runs one save-related server action, chosen by a command string, and then posts an empty
 * response.
 */
using DraveDor;
using DraveDor.Mx5Transport;
using DraveDor.Mx5Profile;
using DraveDor.Mx5ErrCode;
using DraveDor.Mx5Security;
using DraveDor.Mx5Crypt;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdSave : CydaNexCmd
    {
        private string Cmd;

        public CydaNexCmdSave(string Cmd)
        {
            this.Cmd = Cmd;
        }

        public override void Proc()
        {
            IsRunning = true;
            while (!stopFlag)
            {
                // Exact, case-sensitive matching: "save" or a null Cmd calls neither server
                // method, yet a response is still posted.
                if (string.Compare(Cmd, "Save") == 0)
                {
                    Server.Save();
                }
                else if (string.Compare(Cmd, "Update") == 0)
                {
                    Server.Update();
                }
                Server.SetResp(new CydaNexRespSave());
                break;
            }
            IsRunning = false;
        }
    }
}
