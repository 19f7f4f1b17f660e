/*
 * Defines a device-control command whose Proc only posts an empty CydaNexRespDeviceControl,
 * together with response and event classes that hold the bytes or text passed to them, defaulting
 * to empty.
 */
using System;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdDeviceControl : CydaNexCmd
    {
        String Cmd;
        String Param;

        public CydaNexCmdDeviceControl(String Cmd, String Param)
        {
            this.Cmd = Cmd;
            this.Param = Param;
        }

        public override void Proc()
        {
            IsRunning = true;

            // Runs at most once and posts nothing if stopFlag is already set when Proc starts;
            // IsRunning is cleared either way.
            while (!stopFlag)
            {
                Server.SetResp(new CydaNexRespDeviceControl());
                break;
            }
            IsRunning = false;
        }
    }

    public class CydaNexRespDeviceControl : CydaNexResp
    {
        Byte[] Resp;

        public CydaNexRespDeviceControl()
        {
            Resp = new Byte[0];
        }

        public CydaNexRespDeviceControl(Byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override Byte[] GetResp()
        {
            return Resp;
        }
    }

    public class CydaNexEventDeviceControl : CydaNexEvent
    {
        String Event;

        public CydaNexEventDeviceControl()
        {
            Event = string.Empty;
        }

        public CydaNexEventDeviceControl(String Event)
        {
            this.Event = Event;
        }

        public override String GetEvent()
        {
            return Event;
        }
    }
}
