/*
 * Owns one device manager and runs one command at a time on a background thread. The command
 * reports back through a single response slot and a single event slot, both guarded by one mutex.
 * ID, SN and VIDPID are read once, at construction. A caller Starts a command, polls GetResp until
 * it returns true after the command goes idle, may poll GetEvent for progress text, and calls Stop
 * to signal the command and wait for it. The remaining members forward to the device manager. The
 * upgrade members combine flash writes, CRC32 read-back checks and on-device decryption.
 */
using System;
using System.Collections.Generic;

using System.Threading;

using CydaNex.CydaNexCmds;
using DraveDor;

using DraveDor.Mx5Transport;
using Mx5Manager.Mx5DeviceManagment;
using Mx5Manager.Mx5Settings;

namespace CydaNex
{
    public class CydaNexServer
    {
        private String Id;
        private String Sn;
        private String VidPid;

        private Mx5DeviceManager DeviceManager;
        private CydaNexCmd Cmd;
        private CydaNexResp Resp;
        private CydaNexEvent Event;
        private Thread thread;

        /// <summary>
        /// Guards Resp and Event between the command thread and the polling thread; each WaitOne is
        /// released on the same thread, as Mutex requires.
        /// </summary>
        private Mutex mut;

        public CydaNexServer(Mx5DeviceManager DeviceManager)
        {
            this.DeviceManager = DeviceManager;

            // A snapshot taken here; later changes on the device manager are not reflected.
            Id = DeviceManager.DEVICE.RegId;
            Sn = DeviceManager.GetSN();
            VidPid = DeviceManager.GetVidPid();

            Cmd = null;
            Resp = null;
            Event = null;

            mut = new Mutex();
        }
        public string ID
        {
            get { return this.Id; }
        }

        public string SN
        {
            get { return this.Sn; }
        }

        public string VIDPID
        {
            get { return this.VidPid; }
        }

        public Boolean ISBOOTLOAD
        {
            get { return DeviceManager.ISBOOTLOAD; }
        }

        /// <summary>
        /// Set links the command to this server and clears its flags before the thread starts, so
        /// Proc begins with stopFlag false. A background thread does not keep the process alive,
        /// and a null command starts nothing.
        /// </summary>
        public void Start(CydaNexCmd CliCmd)
        {
            Cmd = CliCmd;
            if (Cmd != null)
            {
                Cmd.Set(this);
                thread = new Thread(new ThreadStart(Cmd.Proc));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Sets the stop flag and polls every 20 ms until the command clears IsRunning, then drops
        /// the command. A command that is not running is dropped without waiting.
        /// </summary>
        public void Stop()
        {
            if (Cmd != null)
            {
                if (Cmd.IsRunning)
                {
                    Cmd.Stop();
                    while (Cmd.IsRunning == true)
                    {
                        Thread.Sleep(20);
                    }
                }
                Cmd = null;
            }
        }

        /// <summary>
        /// Returns true only when a command is present and not running. It hands over the response
        /// and empties the slot, so a second call returns true with a null response.
        /// </summary>
        public Boolean GetResp(out CydaNexResp CliResp)
        {
            if (Cmd != null)
            {
                if (Cmd.IsRunning == false)
                {
                    mut.WaitOne();
                    CliResp = Resp;
                    Resp = null;
                    mut.ReleaseMutex();
                    return true;
                }
            }
            CliResp = null;
            return false;
        }

        /// <summary>
        /// Hands over the latest event and empties the slot. Only one slot exists, so events posted
        /// between polls replace one another and only the last is seen.
        /// </summary>
        public Boolean GetEvent(out CydaNexEvent CliEvent)
        {
            if (Event != null)
            {
                mut.WaitOne();
                CliEvent = Event;
                Event = null;
                mut.ReleaseMutex();
                return true;
            }
            CliEvent = null;
            return false;
        }

        /// <summary>
        /// Replaces any response not yet read.
        /// </summary>
        public void SetResp(CydaNexResp Resp)
        {
            mut.WaitOne();
            this.Resp = Resp;
            mut.ReleaseMutex();
        }

        public void SetEvent(CydaNexEvent Event)
        {
            mut.WaitOne();
            this.Event = Event;
            mut.ReleaseMutex();
        }

        public void Jmp2App()
        {
            DeviceManager.Jmp2App();
        }

        public void Jmp2Bl3()
        {
            DeviceManager.Jmp2Bl3();
        }

        /// <summary>
        /// Returns the value bytes from the device's hardware-ID profile, or null when the device
        /// manager returns no profile.
        /// </summary>
        public Byte[] RetrieveHwId()
        {
            DraveDor.Mx5Profile.Mx5BL3Profile BL3Profile = DeviceManager.RetrieveHwId();
            if (BL3Profile != null)
            {
                return BL3Profile.VAL.V;
            }
            return null;
        }

        public bool SaveHwId(Byte[] HwId)
        {
            return DeviceManager.SaveHwId(HwId);
        }

        public Byte[] UpSys()
        {
            return DeviceManager.RetrieveSysFile();
        }

        public void DownSys(Byte[] file)
        {
            DeviceManager.UpdateSysFile(file);
        }

        public Byte[] UpApp()
        {
            return DeviceManager.RetrieveAppFile();
        }

        public void DownApp(Byte[] file)
        {
            DeviceManager.UpdateAppFile(file);
        }

        /// <summary>
        /// A null list counts as success without calling the device; otherwise the result is the
        /// device manager's result.
        /// </summary>
        public Boolean SaveSysSettings(List<Mx5Setting> Settings)
        {
            if (Settings != null)
            {
                if (DeviceManager.SaveSysSettings(Settings) == false)
                {
                    return false;
                }
            }
            return true;
        }

        public Boolean SaveAppSettings(List<Mx5Setting> Settings)
        {
            if (Settings != null)
            {
                if (DeviceManager.SaveAppSettings(Settings) == false)
                {
                    return false;
                }
            }
            return true;
        }

        public Boolean ClearSysSettings()
        {
            return DeviceManager.ClearSysProfiles();
        }

        public Boolean ClearAppSettings()
        {
            return DeviceManager.ClearAppProfiles();
        }

        public void Save()
        {
        }

        public void Update()
        {
        }

        public Boolean BurnFlash(UInt32 Addr, Byte[] Data)
        {
            return DeviceManager.BurnFlash(Addr, Data);
        }

        public Boolean GetFlashCrc32(UInt32 Addr, Int32 Size, out UInt32 Crc32)
        {
            return DeviceManager.GetFlashCrc32(Addr, Size, out Crc32);
        }

        public void FlashLED(bool oo)
        {
            DeviceManager.FlashLED(oo);
        }

        public void FlashLED(bool oo, bool oo2)
        {
            DeviceManager.FlashLED(oo, oo2);
        }

        public bool PreUpgrade(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return DeviceManager.PreUpgrade(Fmd);
        }

        /// <summary>
        /// Works only in bootloader mode. It writes the whole image at Fmd.ADDRESS, reads back the
        /// device CRC32 over the image length, compares it with the host CRC32, and then asks the
        /// device to decrypt that range. The first failure returns false; the decryption result
        /// becomes the return value.
        /// </summary>
        public Boolean Upgrade(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            UInt32 CurrentCrc32;
            if (ISBOOTLOAD)
            {
                if (BurnFlash(Fmd.ADDRESS, Fmd.DATA))
                {
                    if (GetFlashCrc32(Fmd.ADDRESS, Fmd.DATA.Length, out CurrentCrc32))
                    {
                        if (CurrentCrc32 == DraveDor.Mx5CRC32.CRC32(Fmd.DATA))
                        {
                            // The certificate bytes come first and the IV follows. Together they
                            // must fit in 57 bytes, or Array.Copy throws; any unused tail stays
                            // zero.
                            Byte[] Cert = new byte[57];
                            Array.Copy(Fmd.CERT.CERT, Cert, Fmd.CERT.CERT.Length);
                            Array.Copy(Fmd.IV, 0, Cert, Fmd.CERT.CERT.Length, Fmd.IV.Length);

                            return DeviceManager.DecryptFlash(Fmd.ADDRESS, 0, Fmd.DATA.Length, new DraveDor.Mx5Security.Mx5TDesCertificate(Cert));

                        }                       
                    }                    
                }
            }
            return false;
        }

        /// <summary>
        /// The same write and CRC check as Upgrade, without the decryption, so it returns true once
        /// the data is written intact.
        /// </summary>
        public bool Upgrade_Downloading(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            UInt32 CurrentCrc32;
            if (ISBOOTLOAD)
            {
                if (BurnFlash(Fmd.ADDRESS, Fmd.DATA))
                {
                    if (GetFlashCrc32(Fmd.ADDRESS, Fmd.DATA.Length, out CurrentCrc32))
                    {
                        if (CurrentCrc32 == DraveDor.Mx5CRC32.CRC32(Fmd.DATA))
                        {
                            return true;                            
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Example: with Offset 2048 and Size 2048, bytes 2048 to 4095 of the image go to
        /// Fmd.ADDRESS + 2048. If Offset plus Size runs past the data, Array.Copy throws. No CRC
        /// check is made here.
        /// </summary>
        public Boolean Upgrade_Downloading(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd, UInt32 Offset, Int32 Size)
        {
            if (ISBOOTLOAD)
            {
                Byte[] DATA = new byte[Size];
                Array.Copy(Fmd.DATA, Offset, DATA, 0, Size);
                return BurnFlash(Fmd.ADDRESS + Offset, DATA);
            }
            return false;
        }

        /// <summary>
        /// Only the CRC read-back over the full image; run after every slice has been written.
        /// </summary>
        public bool Upgrade_Verifying1(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            UInt32 CurrentCrc32;
            if (ISBOOTLOAD)
            {
                if (GetFlashCrc32(Fmd.ADDRESS, Fmd.DATA.Length, out CurrentCrc32))
                {
                    if (CurrentCrc32 == DraveDor.Mx5CRC32.CRC32(Fmd.DATA))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the decryption step, using the same 57-byte certificate-plus-IV buffer as Upgrade.
        /// </summary>
        public bool Upgrade_Verifying2(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            if (ISBOOTLOAD)
            {
                Byte[] Cert = new byte[57];
                Array.Copy(Fmd.CERT.CERT, Cert, Fmd.CERT.CERT.Length);
                Array.Copy(Fmd.IV, 0, Cert, Fmd.CERT.CERT.Length, Fmd.IV.Length);

                return DeviceManager.DecryptFlash(Fmd.ADDRESS, 0, Fmd.DATA.Length, new DraveDor.Mx5Security.Mx5TDesCertificate(Cert));
            }
            return false;
        }

        /// <summary>
        /// Checks a region other than the raw image: address, size and expected CRC32 all come from
        /// the validation setting built from Fmd.GetCrc32(). The result is true only if the device
        /// CRC32 over that region matches.
        /// </summary>
        public bool Upgrade_Verifying3(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            UInt32 CurrentCrc32;
            if (ISBOOTLOAD)
            {
                Mx5SettingCrc32Validation Crc32Validation = new Mx5SettingCrc32Validation(Fmd.GetCrc32());
                if (GetFlashCrc32(Crc32Validation.ADDRESS, (int)Crc32Validation.SIZE, out CurrentCrc32))
                {
                    return CurrentCrc32 == Crc32Validation.CRC32;
                }
            }
            return false;
        }

        public bool PostUpgrade(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return DeviceManager.PostUpgrade(Fmd);
        }

        public String GetComPortName(byte if_no)
        {
            return DeviceManager.GetComPortName(if_no);
        }

        public void Beep()
        {
            DeviceManager.Beep();
        }

        public void ClearAll()
        {
            DeviceManager.ClearAll();
        }
    }
}
