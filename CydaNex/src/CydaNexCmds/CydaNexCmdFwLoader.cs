/*
 * Runs one firmware-loader action, chosen by a mode number, against the server: jump to the
 * bootloader or to the app, upload or download the system file, or upload or download the app
 * file. It then posts the resulting bytes as its response.
 */
using System;
using DraveDor;

using DraveDor.Mx5Transport;
using DraveDor.Mx5Crypt;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdFwLoader : CydaNexCmd
    {
        private int mode;
        private Byte[] file;

        public CydaNexCmdFwLoader(int mode)
        {
            this.mode = mode;
            this.file = new byte[0];
        }

        public CydaNexCmdFwLoader(int mode, byte[] file)
        {
            this.mode = mode;
            this.file = file;
        }

        public override void Proc()
        {
            IsRunning = true;

            // Modes 2 and 4 replace file with the data read from the device. Modes 0, 1, 3 and 5,
            // and any unknown mode, leave file as it is. For those modes the response echoes the
            // input, or an empty array when the one-argument constructor was used.
            switch (mode)
            {
                case 0:
                    Server.Jmp2Bl3();
                    break;
                case 1:
                    Server.Jmp2App();
                    break;
                case 2:
                    file = Server.UpSys();
                    break;
                case 3:
                    Server.DownSys(file);
                    break;
                case 4:
                    file = Server.UpApp();
                    break;
                case 5:
                    Server.DownApp(file);
                    break;
                default:
                    break;
            }

            // A response is posted for every mode, including unknown ones, and stopFlag is never
            // checked.
            Server.SetResp(new CydaNexRespFwLoader(file));

            IsRunning = false;
        }
    }
}
