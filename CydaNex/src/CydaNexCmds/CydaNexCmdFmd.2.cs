/*
 * Burns a firmware image into device flash through the server and checks the result by CRC32. The
 * command holds a target address, the image bytes and a certificate object built from the given
 * bytes. Proc writes the image chunk by chunk with BurnFlash, then GetFlashCrc32 asks the server
 * for the CRC32 over the written range and compares it with one computed locally. A match posts an
 * empty CydaNexRespFmd, the progress handler turns a percentage into a CydaNexEventFmd, and the
 * response and event classes just carry the bytes or string they were given.
 */
using System;
using System.ComponentModel;

using DraveDor;
using DraveDor.Mx5Security;
using Mx5Manager.Mx5FMD;


namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdFmd : CydaNexCmd
    {
        /// <summary>
        /// Default flash base used by the two-argument constructor; the three-argument form takes
        /// its own address instead.
        /// </summary>
        private const UInt32 ADDR_FMD = 0x08006000;

        private UInt32 addr;
        private Byte[] fw;
        private Mx5TDesCertificate cert;

        /// <summary>
        /// Sets no field: addr stays 0 and fw and cert stay null, so FW must be assigned before
        /// Proc, and CERT cannot be used on an instance built this way.
        /// </summary>
        public CydaNexCmdFmd(String filename)
        {
        }

        public CydaNexCmdFmd(Byte[] fw, Byte[] cert)
        {
            this.addr = ADDR_FMD;
            this.fw = fw;
            this.cert = new Mx5TDesCertificate(cert);
        }

        public CydaNexCmdFmd(UInt32 addr, Byte[] fw, Byte[] cert)
        {
            this.addr = addr;
            this.fw = fw;
            this.cert = new Mx5TDesCertificate(cert);
        }

        public UInt32 ADDR
        {
            get { return addr; }
            set { addr = value; }
        }

        public Byte[] FW
        {
            get { return fw; }
            set { fw = value; }
        }

        /// <summary>
        /// Reads and writes through the certificate object rather than holding the bytes in this
        /// class.
        /// </summary>
        public Byte[] CERT
        {
            get { return cert.CERTIFICATE; }
            set { cert.CERTIFICATE = value; }
        }



        public bool Fmd_PreBurn()
        {
            return false;
        }

        public bool Fmd_PostBurn()
        {
            return false;
        }


        public bool BurnFlash(UInt32 Addr, Byte[] Data)
        {
            if (!Server.BurnFlash(Addr, Data))
                return false;

            return true;
        }

        /// <summary>
        /// Asks the server for the CRC32 of Data.Length bytes of flash starting at Addr, then
        /// compares it with Mx5CRC32 computed over Data; a failed query and a mismatch both return
        /// false.
        /// </summary>
        public bool GetFlashCrc32(UInt32 Addr, Byte[] Data)
        {
            UInt32 pCrc32;
            if (!Server.GetFlashCrc32(Addr, Data.Length, out pCrc32))
                return false;
            UInt32 Crc32 = Mx5CRC32.CRC32(Data);
            if (pCrc32 != Crc32)
                return false;
            return true;
        }


        /// <summary>
        /// Burns fw in chunks of at most 0x800 bytes. For example, 0x1900 bytes are burned as
        /// 0x800, 0x800, 0x800 and then 0x100. Each chunk goes to the addr field (ADDR_FMD unless
        /// given) plus the running offset; the CRC32 of the whole image is then checked once at addr
        /// and a response is posted only when it matches.
        /// </summary>
        public override void Proc()
        {
            IsRunning = true;

            // Offset into fw, kept apart from the field this.addr, which is the flash base; each
            // chunk is written at this.addr plus this offset.
            UInt32 addr = 0x00000000;

            // stopFlag is checked before each chunk, so stopping midway leaves flash partly
            // written and posts no response.
            while (!stopFlag)
            {
                if (addr < fw.Length)
                {
                    // Burn
                    Byte[] data;
                    if ((fw.Length - addr) < 0x800)
                        data = new Byte[fw.Length - addr];
                    else
                        data = new Byte[0x800];
                    Array.Copy(fw, addr, data, 0, data.Length);
                    // A failed burn ends the loop at once, with no validation and no response.
                    if (!BurnFlash(this.addr + addr, data))
                        break;
                    addr += (UInt32)data.Length;
                }
                else
                {
                    // Validate
                    if (GetFlashCrc32(this.addr, this.fw))
                        Server.SetResp(new CydaNexRespFmd());
                    break;
                }
            }
            IsRunning = false;
        }
        
        //BackgroundWorker: Do Work, Progress, Completed
        private void Fmd_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Console.WriteLine("Test_B");
        }
        /// <summary>
        /// Forwards the worker's ProgressPercentage to the server as the text of a CydaNexEventFmd.
        /// </summary>
        private void Fmd_Progress_Event(object sender, ProgressChangedEventArgs e)
        {
            System.Console.WriteLine("Test_B_Progress_Event");
            System.Console.WriteLine(e.ProgressPercentage.ToString()+"%");
            Server.SetEvent(new CydaNexEventFmd(e.ProgressPercentage.ToString()));
        }

        /// <summary>
        /// Posts the same empty response whether the run was cancelled, failed or finished; only
        /// the console text differs.
        /// </summary>
        private void Fmd_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            System.Console.WriteLine("Test_B_Completed");
            if (e.Cancelled)
            {
                Server.SetResp(new CydaNexRespFmd());
                System.Console.WriteLine("Test_B_Completed: Canceled!");
            }
            else if (e.Error != null)
            {

                Server.SetResp(new CydaNexRespFmd());
                System.Console.WriteLine("Test_B_Completed Error: " + e.Error.Message);
            }
            else
            {
                Server.SetResp(new CydaNexRespFmd());
                System.Console.WriteLine("Test_B_Completed Done!");
            }

        }

    }


    public class CydaNexRespFmd : CydaNexResp
    {
        Byte[] Resp;

        public CydaNexRespFmd()
        {
            Resp = new Byte[0];

        }

        public CydaNexRespFmd(Byte[] Resp)
        {
            this.Resp = Resp;
        }

        public override Byte[] GetResp()
        {
            return Resp;
        }
    }

    public class CydaNexEventFmd : CydaNexEvent
    {
        String Event;

        public CydaNexEventFmd()
        {
            Event = string.Empty;
        }

        public CydaNexEventFmd(String Event)
        {
            this.Event = Event;
        }

        public override String GetEvent()
        {
            return Event;
        }
    }

}
