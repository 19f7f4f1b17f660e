/*
 * Runs one loader action chosen by an integer mode and posts the resulting bytes back to the
 * server as a CydaNexRespFwLoader. Modes 0 and 1 call Jmp2Bl3 and Jmp2App. Modes 2 and 4 fetch a
 * file with UpSys or UpApp and keep it, and modes 3 and 5 send the held file with DownSys or
 * DownApp.
 */
using System;

using DraveDor.Mx5Profile;
using Mx5Manager.Mx5Settings;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdFwLoader : CydaNexCmd
    {
        Int32 mode;
        Byte[] file;

        public CydaNexCmdFwLoader(Int32 mode)
        {
            this.mode = mode;
            this.file = new Byte[0];
        }

        public CydaNexCmdFwLoader(Int32 mode, Byte[] file)
        {
            this.mode = mode;
            this.file = file;
        }

        public override void Proc()
        {
            IsRunning = true;
            switch (mode)
            {
                case 0:
                    Server.Jmp2Bl3();
                    break;
                case 1:
                    Server.Jmp2App();
                    break;
                case 2:
                    this.file = Server.UpSys();
                    break;
                case 3:
                    Server.DownSys(file);
                    break;
                case 4:
                    this.file = Server.UpApp();
                    break;
                case 5:
                    Server.DownApp(file);
                    break;
                default:
                    break;
            }
            // The response always carries file: the uploaded bytes for modes 2 and 4, the sent
            // bytes for modes 3 and 5, and otherwise whatever the constructor stored, which is an
            // empty array for the one-argument form. An unknown mode does nothing but still
            // responds.
            Server.SetResp(new CydaNexRespFwLoader(file));
            IsRunning = false;
        }
    }

    public class CydaNexRespFwLoader : CydaNexResp
    {
        Byte[] Resp;

        public CydaNexRespFwLoader()
        {
            Resp = new Byte[0];
        }

        public CydaNexRespFwLoader(Byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override Byte[] GetResp()
        {
            return Resp;
        }
    }

    public class CydaNexEventFwLoader : CydaNexEvent
    {
        String Event;

        public CydaNexEventFwLoader()
        {
            Event = string.Empty;
        }

        public CydaNexEventFwLoader(String Event)
        {
            this.Event = Event;
        }

        public override String GetEvent()
        {
            return Event;
        }
    }
}
