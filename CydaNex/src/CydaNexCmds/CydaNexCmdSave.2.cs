/*
 * Runs a save or update request against the server and answers with an empty CydaNexRespSave; the
 * response and event classes only carry the bytes or text they were given.
 */
using System;



namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdSave : CydaNexCmd
    {

        String Cmd;

        public CydaNexCmdSave(String Cmd)
        {
            this.Cmd = Cmd;
        }

        public override void Proc()
        {
            IsRunning = true;

            while (!stopFlag)
            {
                // Matching is exact and case-sensitive. "Save" calls Server.Save, "Update" calls
                // Server.Update, and any other text calls neither but still gets a response,
                // unless stopFlag was already set.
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

    public class CydaNexRespSave : CydaNexResp
    {
        Byte[] Resp;


        public CydaNexRespSave()
        {
            Resp = new Byte[0];

        }

        public CydaNexRespSave(Byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override Byte[] GetResp()
        {
            return Resp;
        }
    }

    public class CydaNexEventSave : CydaNexEvent
    {
        String Event;

        public CydaNexEventSave()
        {
            Event = string.Empty;
        }

        public CydaNexEventSave(String Event)
        {
            this.Event = Event;
        }

        public override String GetEvent()
        {
            return Event;
        }
    }
}
