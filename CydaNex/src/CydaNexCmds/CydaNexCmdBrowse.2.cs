/*
 * Defines the browse command, its response and its event types. Proc marks the command running,
 * posts an empty CydaNexRespBrowse to the server whatever Cmd holds, and then clears the running
 * flag. The response and event classes only hold the byte array or string passed in, which
 * defaults to empty.
 */
using System;



namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdBrowse : CydaNexCmd
    {

        String Cmd;
        String Param;
        
        public CydaNexCmdBrowse()
        {

        }

        public CydaNexCmdBrowse(String Cmd, String Param)
        {
            this.Cmd = Cmd;
            this.Param = Param;
        }

        public override void Proc()
        {
            IsRunning = true;
   
            // The loop body runs at most once because of the break below, and if stopFlag is
            // already set when Proc starts, no response is posted at all.
            while (!stopFlag)
            {
                switch (Cmd)
                {
                    default:
                        Server.SetResp(new CydaNexRespBrowse());
                        break;
                }
                break;
            }
            IsRunning = false;
        }
    }

    public class CydaNexRespBrowse : CydaNexResp
    {
        Byte[] Resp;


        public CydaNexRespBrowse()
        {
            Resp = new Byte[0];
    
        }

        public CydaNexRespBrowse(Byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override Byte[] GetResp()
        {
            return Resp;
        }
    }

    public class CydaNexEventBrowse : CydaNexEvent
    {
        String Event;
        
        public CydaNexEventBrowse()
        {
            Event = string.Empty;
        }

        public CydaNexEventBrowse(String Event)
        {
            this.Event = Event;
        }

        public override String GetEvent()
        {
            return Event;
        }
    }

}
