/*
 * Writes a firmware image to device flash from a server-run thread, sending it in pieces of at
 * most 2048 bytes and then asking the device for a CRC32 to compare with one computed on the host.
 * The constructors keep the image, a target address and a certificate built from the given bytes.
 * The server must be linked through Set before Proc runs, since every flash call goes through it.
 * The handlers with BackgroundWorker signatures forward progress to the server as events and post
 * a response when the work completes.
 */
using System;
using System.ComponentModel;
using DraveDor;
using DraveDor.Mx5Security;

using DraveDor.Mx5Transport;
using DraveDor.Mx5Crypt;
using DraveDor.Mx5Events;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdFmd : CydaNexCmd
    {
        private UInt32 addr;
        private Byte[] fw;
        private Mx5TDesCertificate cert;

        public CydaNexCmdFmd(String filename)
        {
        }

        public CydaNexCmdFmd(Byte[] fw, Byte[] cert)
        {
            // Without an explicit address, the target is fixed at 0x08006000.
            this.addr = 0x08006000u;
            //save firmware
            this.fw = fw;
            //save cert & iv
            this.cert = new Mx5TDesCertificate(cert);
        }

        public CydaNexCmdFmd(UInt32 addr, Byte[] fw, Byte[] cert)
        {
            this.addr = addr;
            //save firmware
            this.fw = fw;
            //save cert & iv
            this.cert = new Mx5TDesCertificate(cert);
        }

        public UInt32 ADDR
        {
            get { return this.addr; }
            set { this.addr = value; }
        }

        public Byte[] FW
        {
            get { return fw; }
            set { fw = value; }
        }

        public Byte[] CERT
        {
            // Reads and writes the certificate bytes through the Mx5Certificate view of the stored
            // certificate.
            get { return ((Mx5Certificate)cert).CERTIFICATE; }
            set { ((Mx5Certificate)cert).CERTIFICATE = value; }
        }
        public Boolean Fmd_PreBurn()
        {
            Boolean needReboot = false;
            return needReboot == true ? true : false;
        }
        public Boolean Fmd_PostBurn()
        {
            return false;
        }
        public Boolean BurnFlash(UInt32 Addr, Byte[] Data)
        {
            return Server.BurnFlash(Addr, Data);
        }
        /// <summary>
        /// Returns true only when the device reports a CRC32 over Data.Length bytes from Addr and
        /// that value equals the host CRC32 of Data.
        /// </summary>
        public Boolean GetFlashCrc32(UInt32 Addr, Byte[] Data)
        {
            UInt32 crc32;
            return Server.GetFlashCrc32(Addr, Data.Length, out crc32) && (crc32 == Mx5CRC32.CRC32(Data))
                ;
        }
        /// <summary>
        /// Sends one piece per pass while bytes remain, then runs the CRC check once and posts a
        /// response when it matches. For a 5000-byte image, the passes send 2048, 2048 and then 904
        /// bytes.
        /// </summary>
        public override void Proc()
        {
            IsRunning = true;

            UInt32 pos = 0;
            while (stopFlag == false)
            {
                 if (pos < fw.Length)
                {
                    //download all data to device
                    Byte[] Data;
                    // The last piece is cut down to whatever remains, so Array.Copy never reads
                    // past the end of the image.
                    if (fw.Length - pos < 2048)
                    {
                        Data = new Byte[fw.Length - pos];
                    }
                    else
                    {
                        Data = new Byte[2048];
                    }
                    Array.Copy(fw, pos, Data, 0, (UInt32)(Data.Length));

                    // A failed write leaves the loop: pos does not advance, IsRunning is cleared,
                    // and no response is posted.
                    if (BurnFlash(addr + pos, Data) == false)
                        break;

                    pos += (UInt32)Data.Length;
                }
                else
                {
                    if (GetFlashCrc32(addr, fw))
                        Server.SetResp(new CydaNexRespFmd());
                    break;
                }
            }
            IsRunning = false;
        }

        private void Fmd_DoWork(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("Test_B");
            
        }
        private void Fmd_Progress_Event(object sender, ProgressChangedEventArgs e)
        {Console.WriteLine("Test_B_Progress_Event");
            int a = e.ProgressPercentage;
            Console.WriteLine(a.ToString() + "%");

            // The percentage reaches the server as a text event, for example "42", which
            // overwrites any event not yet read.
            Server.SetEvent(new CydaNexEventFmd(e.ProgressPercentage.ToString()));
        } 
        /// <summary>
        /// All three outcomes post the same empty response, so only the console output shows
        /// whether the work was cancelled, failed or finished.
        /// </summary>
        private void Fmd_Completed(object sender, RunWorkerCompletedEventArgs e)
        {Console.WriteLine("Test_B_Completed");
            if (e.Cancelled)
            {
                Server.SetResp(new CydaNexRespFmd());
                Console.WriteLine("Test_B_Completed: Canceled!");
            }
            else if (e.Error != null)
            {
                Server.SetResp(new CydaNexRespFmd());
                Console.WriteLine("Test_B_Completed Error: " + e.Error.Message);
            }
            else
            {
                Server.SetResp(new CydaNexRespFmd());
                Console.WriteLine("Test_B_Completed Done!");
            }
        }
    }
}
