/*
 * Exposes USB devices handled by a device-manager layer as devices, units, servers and clients,
 * and runs commands on them. A caller gets devices or units from CydaNexServers, opens one through
 * CydaNexUI.OpenClient, which connects a CydaNexServer bound to one open device manager, and then
 * calls the server's device operations directly or runs a CydaNexCmd with CmdRespEvent. That call
 * starts the command on a background thread and polls the server's response and event slots, which
 * a mutex guards, until a response arrives or the timeout passes. Upgrade methods write, CRC-check
 * and decrypt an image on a device in bootloader mode, either in one call or in separate steps.
 * Units group devices and pick their name and image from an XML configuration.
 */
using System;
using System.Collections.Generic;
using DraveDor;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Security;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using Mx5Cpp;
using Mx5Manager.Mx5DeviceManagment;
using Mx5Manager.Mx5FMD;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5UnitManagement;

namespace CydaNex
{
    //
    // class CydaNexDevice  -  Mx5 client API
    //
    public class CydaNexDevice
    {
        // members
        private string   RegId;
        /// <summary>
        /// CydaNexDevice holds what the lookups learn about one USB device, plus the client bound
        /// to it once opened. The constructor takes only the registration id; the other fields stay
        /// null until a lookup or caller sets them.
        /// </summary>
        private string   SerialNumber;
        /// <summary>
        /// VidPid holds eight uppercase hex digits, VID then PID, as the lookups build it; for
        /// example VID 10 and PID 255 give "000A00FF".
        /// </summary>
        private string   VidPid;
        private string   Name;
        /// <summary>
        /// HwId comes from the unit lookup, and CydaNexUnit tries it first when picking a name or
        /// an image.
        /// </summary>
        private byte[]   HwId;
        private CydaNexService.CydaNexClient CliClient;

        public CydaNexDevice(string RegId)
        {
            this.RegId = RegId;
            this.HwId  = null;

            CliClient  = null;
        }

        public string ID
        {
            get { return this.RegId; }
            set { this.RegId = value; }
        }

        public string SN
        {
            get { return this.SerialNumber; }
            set { this.SerialNumber = value; }
        }

        public string VIDPID
        {
            get { return this.VidPid; }
            set { this.VidPid = value; }
        }

        public string NAME
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        public byte[] HWID
        {
            get { return this.HwId; }
            set { this.HwId = value; }
        }

        public Boolean ISBOOTLOAD
        {
            get
            {
                // The bound client's answer is used only when the client, its serial profile and
                // that profile's master entry are all present; otherwise the answer comes from the
                // VID/PID string alone, so a device that was never opened can still be classified.
                if ((CliClient != null) && (CliClient.SRLPROFILE != null) && (CliClient.SRLPROFILE.SRLMASTER != null))
                {
                    return (CliClient.ISBOOTLOAD);
                }
                return (DraveDor.DraveDorApi.IsBootload(VIDPID));
            }
        }

        public CydaNexService.CydaNexClient CLIENT
        {
            get { return (this.CliClient); }
            set { this.CliClient = value; }
        }
    }

    //
    // class CydaNex          -  Mx5 client transaction base class
    //
    public abstract class CydaNex
    {
        /// <summary>
        /// Set clears IsRunning, the server's Stop waits while it is true, and GetResp reads false
        /// as finished, so a command's Proc has to raise and lower it for those to work.
        /// </summary>
        public Boolean       IsRunning;
        /// <summary>
        /// stopFlag is only a request: Stop raises it and nothing here interrupts the thread, so a
        /// running Proc has to poll it to end early.
        /// </summary>
        public Boolean       stopFlag;
        public CydaNexServer  Server;

        public abstract void Proc();

        public void Set(CydaNexServer Server)
        {
            // The server calls Set just before starting the command thread, so both flags start
            // false on every run, even when the same command object is started again.
            this.Server  = Server;

            this.IsRunning = false;
            this.stopFlag  = false;
        }

        public void Stop()
        {
            this.stopFlag  = true;
        }
    }

    //
    // class CydaNexCmd       -  Mx5 client transaction command base class
    //
    public abstract class CydaNexCmd : CydaNex
    {
        /// <summary>
        /// The default Proc returns at once and never calls SetResp, so a command that does not
        /// override it leaves the response slot empty.
        /// </summary>
        public override void Proc()
        {
        }
    }

    //
    // class CydaNexResp      -  Mx5 client transaction response base class
    //
    public abstract class CydaNexResp : CydaNex
    {
        /// <summary>
        /// The server passes the response object along without reading these bytes.
        /// </summary>
        public abstract byte[] GetResp();

        public override void Proc()
        {
        }
    }

    //
    // class CydaNexEvent     -  Mx5 client event base class
    //
    public abstract class CydaNexEvent : CydaNex
    {
        public abstract string GetEvent();

        public override void Proc()
        {
        }
    }


    //
    // class CydaNexServer    -  Mx5 client server
    //
    public class CydaNexServer
    {
        // members
        private string                              Id;
        /// <summary>
        /// A CydaNexServer wraps one opened device manager and caches its id, serial number and
        /// VID/PID at construction, so later reads of ID, SN and VIDPID do not go back to the
        /// device. It keeps one command thread reference and hands the response and events to a
        /// polling caller through single slots guarded by one mutex.
        /// </summary>
        private string                              Sn;
        private string                              VidPid;
        private Mx5DeviceManager                    DeviceManager;

        /// <summary>
        /// Cmd stays set after its thread finishes until Stop clears it; GetResp relies on this to
        /// know a command was started.
        /// </summary>
        private CydaNexCmd                           Cmd;
        /// <summary>
        /// Resp and Event are one-deep slots: a second SetResp before the caller collects replaces
        /// the first, and collecting empties the slot.
        /// </summary>
        private CydaNexResp                          Resp;
        private CydaNexEvent                         Event;
        private System.Threading.Thread             thread;
        /// <summary>
        /// mut makes each setter's write and each getter's read-and-clear happen as one step, so a
        /// value is handed over once even when setter and getter run on different threads.
        /// </summary>
        private System.Threading.Mutex              mut;

        // constructor
        public CydaNexServer(Mx5DeviceManager DeviceManager)
        {
            this.DeviceManager = DeviceManager;

            // These values are read once here, so the device manager must already be open; Connect
            // opens it before constructing a server.
            Id    = DeviceManager.DEVICE.RegId;
            Sn    = DeviceManager.GetSN();
            VidPid= DeviceManager.GetVidPid();

            Cmd = null;
            Resp= null;
            Event = null;
            mut = new System.Threading.Mutex();
        }

        public string ID
        {
            get { return Id; }
        }

        public string SN
        {
            get { return Sn; }
        }

        public string VIDPID
        {
            get { return VidPid; }
        }

        public Boolean ISBOOTLOAD
        {
            get { return this.DeviceManager.ISBOOTLOAD; }
        }

        public Mx5DeviceManager DEVICEMANAGER
        {
            get { return this.DeviceManager; }
        }

        public int DEVICE_TYPE
        {
            get { return this.DeviceManager.getMaster(); }
        }

        public Mx5SRLProfile SRLPROFILE
        {
            get { return this.DeviceManager.getSrlProfile(); }
        }

        public void Start(CydaNexCmd CliCmd)
        {
            // A null command still clears Cmd and starts nothing, so a later GetResp returns
            // false.
            this.Cmd = CliCmd;
            if (Cmd != null)
            {
                Cmd.Set(this);
                thread            = new System.Threading.Thread(Cmd.Proc);
                // As a background thread it does not keep the process alive at exit.
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void Stop()
        {
            // stop any cmd running
            if (Cmd != null)
            {
                // The stop request is raised even if the thread has not yet set IsRunning, and
                // Cmd is dropped only after its thread has ended.
                Cmd.Stop();
                if (Cmd.IsRunning)
                {
                    // Polls every 20 ms until the command reports it is no longer running; this
                    // wait has no time limit.
                    while (Cmd.IsRunning)
                    {
                        System.Threading.Thread.Sleep(20);
                    }
                }
                // Join waits for the thread itself to end; it is skipped when Stop runs on the
                // command thread, since a thread joining itself would never return.
                if ((thread != null) && (thread != System.Threading.Thread.CurrentThread))
                {
                    thread.Join();
                }
                Cmd = null;
            }
        }

        //
        // caller should check Cmd.IsRunning is false before calling GetResp
        // return true if resp is ready or cmd failed no resp, return false if waiting for resp
        //
        public Boolean GetResp(out CydaNexResp CliResp)
        {
            // True means the command has finished, not that a response exists: the slot is empty
            // if the command ended without SetResp, or if IsRunning was still false because the
            // thread had not yet raised it, so callers also test CliResp for null. After Stop
            // clears Cmd this returns false.
            if ((Cmd != null) && (Cmd.IsRunning == false))
            {
                mut.WaitOne();
                CliResp = this.Resp;
                this.Resp = null;
                mut.ReleaseMutex();
                return true;
            }

            CliResp = null;
            return false;
        }

        public Boolean GetEvent(out CydaNexEvent CliEvent)
        {
            // True hands over the waiting event and empties the slot; false returns null when
            // nothing waits.
            if (Event != null)
            {
                mut.WaitOne();
                CliEvent = this.Event;
                this.Event = null;
                mut.ReleaseMutex();
                return true;
            }

            CliEvent = null;
            return false;
        }

        public void SetResp(CydaNexResp Resp)
        {
            mut.WaitOne();
            // Overwrites any response still waiting in the slot.
            this.Resp = Resp;
            mut.ReleaseMutex();
        }

        public void SetEvent(CydaNexEvent Event)
        {
            mut.WaitOne();
            this.Event = Event;
            mut.ReleaseMutex();
        }

        //
        // CydaNex API
        //
        public void Jmp2App()
        {
            DeviceManager.Jmp2App();
        }

        public void Jmp2Bl3()
        {
            DeviceManager.Jmp2Bl3();
        }

        public byte[] RetrieveHwId()
        {
            Mx5BL3Profile BL3Profile = null;
                
            // The result is the value bytes of the BL3 profile the device manager reads back, or
            // null when it returns no profile.
            BL3Profile = DeviceManager.RetrieveHwId();
            if (BL3Profile != null)
            {
                return(BL3Profile.VAL.V);
            }
            return null;
        }

        public Boolean SaveHwId(byte[] HwId)
        {
            return DeviceManager.SaveHwId(HwId);
        }

        public byte[] UpSys()
        {
            return(DeviceManager.RetrieveSysFile());
        }

        public void DownSys(byte[] file)
        {
            DeviceManager.UpdateSysFile(file);
        }

        public byte[] UpApp()
        {
            return (DeviceManager.RetrieveAppFile());
        }

        public void DownApp(byte[] file)
        {
            DeviceManager.UpdateAppFile(file);
        }

        /// <summary>
        /// Returns the device manager's result for a non-null list, and false for a null list.
        /// </summary>
        public Boolean SaveSysSettings(List<Mx5Setting> Settings)
        {
            if (Settings != null)
            {
                return DeviceManager.SaveSysSettings(Settings);
            }
            return false;
        }

        public Boolean SaveAppSettings(List<Mx5Setting> Settings)
        {
            // Unlike SaveSysSettings, a null list counts as success and sends nothing; only a
            // non-null list that the device manager rejects gives false.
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

        //
        // update profiles
        //
        public void Save()
        {
        }

        public void Update()
        {
        }

        public Boolean BurnFlash(UInt32 Addr, byte[] Data)
        {
            return this.DeviceManager.BurnFlash(Addr, Data);
        }

        public Boolean GetFlashCrc32(UInt32 Addr, int Size, out UInt32 Crc32)
        {
            // Crc32 is the device's CRC over Size bytes from Addr; the Upgrade methods compare it
            // only when this returns true.
            return this.DeviceManager.GetFlashCrc32(Addr, Size, out Crc32);
        }

        public void FlashLED(Boolean oo)
        {
            this.DeviceManager.FlashLED(oo);
        }

        public void FlashLED(Boolean oo, Boolean oo2)
        {
            this.DeviceManager.FlashLED(oo, oo2);
        }

        public Boolean PreUpgrade(Mx5FmdFile Fmd)
        {
            return(DeviceManager.PreUpgrade(Fmd));
        }

        public Boolean Upgrade(Mx5FmdFile Fmd)
        {
            // Upgrade does the whole bootloader upgrade in one call: write the image at its
            // address, read back the device's CRC32 over the same length and compare it with the
            // CRC32 computed here, then ask the device to decrypt that range. A failing step, or a
            // device not in bootloader mode, gives false and skips the rest, so decryption runs
            // only on data that matched.
            UInt32 Crc32;

            // for BL3 device only
            if (ISBOOTLOAD == true)
            {
                // burn flash delete/overwrite output.fmd data and verify crc - output.crc32
                if (this.BurnFlash(Fmd.ADDRESS, Fmd.DATA) == true)
                {
                    // crc32(actual data)
                    if (this.GetFlashCrc32(Fmd.ADDRESS, Fmd.DATA.Length, out Crc32) == true)
                    {
                        // Example: for a 4096-byte image both CRCs cover 4096 bytes from
                        // Fmd.ADDRESS; if one byte differs the values differ and the method
                        // returns false without decrypting.
                        if (Crc32 == Mx5CRC32.CRC32(Fmd.DATA))
                        {

                            // decrypt
                            byte[] Cert= new byte[57];

                            // construct certificate
                            System.Array.Copy(Fmd.CERT.CERT, Cert, Fmd.CERT.CERT.Length);
                            // The IV is copied at the offset where the certificate bytes end, so
                            // the buffer holds the certificate immediately followed by the IV.
                            System.Array.Copy(Fmd.IV, 0, Cert, Fmd.CERT.CERT.Length, Fmd.IV.Length);  // input.iv

                            return this.DeviceManager.DecryptFlash(
                                                        Fmd.ADDRESS, 
                                                        0, 
                                                        Fmd.DATA.Length, 
                                                        new Mx5TDesCertificate(Cert)
                                                       );
                        }
                    }
                }
            }

            return false;
        }

        public Boolean Upgrade_Downloading(Mx5FmdFile Fmd)
        {
            // This overload does only the write and CRC check of Upgrade; decryption is left to
            // Upgrade_Verifying2.
            UInt32 Crc32;

            // for BL3 device only
            if (ISBOOTLOAD == true)
            {
                // burn flash delete/overwrite output.fmd data and verify crc - output.crc32
                if (this.BurnFlash(Fmd.ADDRESS, Fmd.DATA) == true)
                {
                    // crc32(actual data)
                    if (this.GetFlashCrc32(Fmd.ADDRESS, Fmd.DATA.Length, out Crc32) == true)
                    {
                        if (Crc32 == Mx5CRC32.CRC32(Fmd.DATA))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public Boolean Upgrade_Downloading(Mx5FmdFile Fmd, UInt32 Offset, int Size)
        {
            // for BL3 device only
            if (ISBOOTLOAD == true)
            {
                // Writes one slice: Size bytes taken from Fmd.DATA at Offset go to flash at
                // Fmd.ADDRESS plus Offset, keeping the image's layout. Example: ADDRESS 0x8000,
                // Offset 0x100 and Size 64 copy DATA[256..319] to 0x8100. No CRC is checked here;
                // Upgrade_Verifying1 checks the whole image. Array.Copy throws when Offset plus
                // Size runs past the end of DATA.
                byte[] Data = new byte[Size];

                // burn flash delete/overwrite output.fmd data
                Array.Copy(Fmd.DATA, Offset, Data, 0, Size);
                return (this.BurnFlash(Fmd.ADDRESS+Offset, Data));
            }

            return false;
        }

        public Boolean Upgrade_Verifying1(Mx5FmdFile Fmd)
        {
            // Checks the whole image range against the local CRC32 without writing, so it can
            // follow a series of slice writes.
            if (ISBOOTLOAD == true)
            {
                UInt32 Crc32;

                // crc32(actual data)
                if (this.GetFlashCrc32(Fmd.ADDRESS, Fmd.DATA.Length, out Crc32) == true)
                {
                    return (Crc32 == Mx5CRC32.CRC32(Fmd.DATA));
                }
            }

            return false;
        }

        public Boolean Upgrade_Verifying2(Mx5FmdFile Fmd, int timeoutMs)
        {
            // for BL3 device only
            if (ISBOOTLOAD == true)
            {
                // Builds the same certificate-then-IV buffer as Upgrade and passes timeoutMs
                // through to the device manager's decrypt.
                byte[] Cert = new byte[57];

                // construct certificate
                System.Array.Copy(Fmd.CERT.CERT, Cert, Fmd.CERT.CERT.Length);
                System.Array.Copy(Fmd.IV, 0, Cert, Fmd.CERT.CERT.Length, Fmd.IV.Length);  // input.iv

                return this.DeviceManager.DecryptFlash(
                                                Fmd.ADDRESS,
                                                0,
                                                Fmd.DATA.Length,
                                                timeoutMs,
                                                new Mx5TDesCertificate(Cert)
                                               );
            }

            return false;
        }

        public Boolean Upgrade_Verifying3(Mx5FmdFile Fmd)
        {
            // for BL3 device only
            if (ISBOOTLOAD == true)
            {
                UInt32 Crc32;

                // The address, size and expected CRC come from the record Fmd.GetCrc32 supplies,
                // not from the image data, so the checked range need not match the written one.
                Mx5SettingCrc32Validation Settings = new Mx5SettingCrc32Validation(Fmd.GetCrc32());

                // crc32(actual data)
                if (this.GetFlashCrc32(Settings.ADDRESS, (int)Settings.SIZE, out Crc32) == true)
                {
                    return (Crc32 == Settings.CRC32);
                }
            }

            return false;
        }

        public Boolean PostUpgrade(Mx5FmdFile Fmd)
        {
            return(DeviceManager.PostUpgrade(Fmd));
        }

        public string GetComPortName(byte if_no)
        {
            return (this.DeviceManager.GetComPortName(if_no));
        }

        public void LedOff()
        {
            this.DeviceManager.LedOff();
        }
        public void LedOn()
        {
            this.DeviceManager.LedOn();
        }
        public void Beep()
        {
            this.DeviceManager.Beep();
        }

        public void ClearAll()
        {
            this.DeviceManager.ClearAll();
        }

        public void AdmEraseAll()
        {
            this.DeviceManager.AdmEraseAll();
        }
    }


    //
    // class CydaNexServers - activating Mx5 servers
    //
    public class CydaNexServers
    {
        // members
        private Mx5DeviceManagers DeviceManagers;

        public CydaNexServers()
        {
            // CydaNexServers owns one Mx5DeviceManagers collection; every lookup and connect below
            // goes through it, and most refresh it first so devices attached or removed since the
            // last call are seen.
            this.DeviceManagers = new Mx5DeviceManagers();
        }

        public void Refresh()
        {
            this.DeviceManagers.Refresh();
        }

        public List<CydaNexDevice> LookupDevices()
        {
            this.DeviceManagers.Refresh();
            // Null comes back when the manager list has no device collection, and an empty list
            // when it has one with no devices. Each entry carries only its registration id and
            // VID/PID; its serial number and hardware id stay null.
            if (DeviceManagers.DEVICES != null)
            {
                List<CydaNexDevice> Devices      = new List<CydaNexDevice>();

                foreach (Mx5UsbDevice Device in this.DeviceManagers.DEVICES)
                {
                    CydaNexDevice CliDevice = new CydaNexDevice(Device.RegId);        // RegId
                    // X4 pads each value to four uppercase hex digits, so VID 0x12 and PID 0xAB
                    // become "001200AB".
                    CliDevice.VIDPID       = Device.Vid.ToString("X4") + Device.Pid.ToString("X4");  // VID-PID
                    Devices.Add(CliDevice);
                }

                return(Devices);
            }

            return null;
        }

        public CydaNexDevice LookupDevice(string sn)
        {
            // The serial number is known only after Connect, so each device is opened in turn, its
            // SN read, and the device disconnected again before comparing. Devices that fail to
            // connect are skipped; the first exact, case-sensitive match ends the scan, and with
            // no match the result is null.
            CydaNexDevice ret = null;

            this.DeviceManagers.Refresh();
            if (DeviceManagers.DEVICES != null)
            {
                foreach (Mx5UsbDevice Device in this.DeviceManagers.DEVICES)
                {
                    CydaNexServer CliServer = this.Connect(Device.RegId);        // RegId
                    if (CliServer != null)
                    {
                        string cli_sn = CliServer.SN;

                        this.Disconnect(Device.RegId);
                        if (cli_sn != null)
                        {
                            if (String.Compare(sn, cli_sn) == 0)
                            {
                                ret = new CydaNexDevice(Device.RegId);           // RegId
                                ret.SN = cli_sn;                                // SN
                                break;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        public string GetDeviceName(string RegId)
        {
            return this.DeviceManagers.GetDeviceName(RegId);
        }

        public CydaNexServer Connect(string RegId)
        {
            // Refreshing first lets a device attached since the last lookup be opened by its id.
            this.DeviceManagers.Refresh();
            try
            {
                // A server is built only when Open succeeds, because its constructor reads the
                // serial number and VID/PID from the open manager.
                if (this.DeviceManagers.Open(RegId) == true)
                {
                    return new CydaNexServer(this.DeviceManagers.GetDeviceManager(RegId));
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // An index-out-of-range thrown while opening is written to the console and
                // reported as a null server, the same result as a failed open.
                Console.WriteLine("Index out of range exception occured while creating Mx5TLV object.");
                Console.WriteLine(ex.ToString());
                return (null);
            }

            return null;
        }

        public Boolean Disconnect(string RegId)
        {
            return(this.DeviceManagers.Close(RegId));
        }

        public CydaNexUnit GroupUnits(List<CydaNexUnit> CliUnits)
        {
            // One random 4-byte group id is drawn per call and written to every device that opens,
            // so all of them share it. Each device is closed right after the write; devices that
            // fail to open are neither updated nor placed in the unit, and if none opens the
            // result is null.
            byte[]          GroupId = new byte[4];
            Random          rnd = new Random();
            CydaNexUnit      Unit = null;

            rnd.NextBytes(GroupId);

            foreach (CydaNexUnit CliUnit in CliUnits)
            {
                foreach (CydaNexDevice CliDevice in CliUnit.CLIDEVICES)
                {
                    if (DeviceManagers.Open(CliDevice.ID) == true)
                    {
                        this.DeviceManagers.GetDeviceManager(CliDevice.ID).UpdateGroupId(GroupId);
                        this.DeviceManagers.Close(CliDevice.ID);

                        // group all devices together
                        if (Unit == null)
                        {
                            Unit = new CydaNexUnit();
                        }
                        Unit.Add(CliDevice);
                    }
                }
            }

            return Unit;
        }

        public List<CydaNexUnit> UngroupUnit(CydaNexUnit CliUnit)
        {
            // Each device that opens is written a newly allocated 4-byte group id and placed in
            // its own single-device unit, so a unit of two devices yields two units. The list is
            // refreshed before every open, and null is returned when no device opens.
            List<CydaNexUnit> CliUnits = null;

            foreach (CydaNexDevice CliDevice in CliUnit.CLIDEVICES)
            {
                this.DeviceManagers.Refresh();
                if (this.DeviceManagers.Open(CliDevice.ID) == true)
                {
                    byte[] GroupId = new byte[4];

                    this.DeviceManagers.GetDeviceManager(CliDevice.ID).UpdateGroupId(GroupId);
                    this.DeviceManagers.Close(CliDevice.ID);

                    // ungroup each device
                    if (CliUnits == null)
                    {
                        CliUnits = new List<CydaNexUnit>();
                    }

                    CydaNexUnit Unit = new CydaNexUnit();
                    Unit.Add(CliDevice);
                    CliUnits.Add(Unit);
                }
            }

            return CliUnits;
        }

        public byte[] GetSysSettingsFile(CydaNexDevice CliDevice)
        {
            // Opens the device, reads the system file and closes it again even when no manager is
            // found for the id; null means the open failed, no manager exists, or the read gave
            // null.
            byte[] Settings = null;

            if (DeviceManagers.Open(CliDevice.ID) == true)
            {
                Mx5DeviceManager DeviceManager = this.DeviceManagers.GetDeviceManager(CliDevice.ID);
                if (DeviceManager != null)
                {
                    Settings = DeviceManager.RetrieveSysFile();
                }
                DeviceManagers.Close(CliDevice.ID);
            }
            return Settings;
        }

        public Boolean SetSysSettingsFile(CydaNexDevice CliDevice, byte[] SettingsFile)
        {
            return false;
        }

        public byte[] GetAppSettingsFile(CydaNexDevice CliDevice)
        {
            // Same open, read and close sequence as GetSysSettingsFile, reading the application
            // file instead.
            byte[] Settings = null;

            if (DeviceManagers.Open(CliDevice.ID) == true)
            {
                Mx5DeviceManager DeviceManager = this.DeviceManagers.GetDeviceManager(CliDevice.ID);
                if (DeviceManager != null)
                {
                    Settings = DeviceManager.RetrieveAppFile();
                }
                DeviceManagers.Close(CliDevice.ID);
            }
            return Settings;
        }

        public Boolean SetAppSettings(CydaNexDevice CliDevice, byte[] SettingsFile)
        {
            return false;
        }


        /// <summary>
        /// Unlike the overload taking CydaNexDevice, this does not open or close the device. It
        /// relies on the client's connection already being open.
        /// </summary>
        public byte[] GetSysSettingsFile(CydaNexService.CydaNexClient CliClient)
        {
            byte[] Settings = null;

            // The manager is looked up by the client's ID; a null manager gives a null result.
            Mx5DeviceManager DeviceManager = this.DeviceManagers.GetDeviceManager(CliClient.ID);
            if (DeviceManager != null)
            {
                Settings = DeviceManager.RetrieveSysFile();
            }
            return Settings;
        }

        public Boolean SetSysSettingsFile(CydaNexService.CydaNexClient CliClient, byte[] SettingsFile)
        {
            return false;
        }

        public byte[] GetAppSettingsFile(CydaNexService.CydaNexClient CliClient)
        {
            byte[] Settings = null;

            Mx5DeviceManager DeviceManager = this.DeviceManagers.GetDeviceManager(CliClient.ID);
            if (DeviceManager != null)
            {
                Settings = DeviceManager.RetrieveAppFile();
            }
            return Settings;
        }

        public Boolean SetAppSettings(CydaNexService.CydaNexClient CliClient, byte[] SettingsFile)
        {
            return false;
        }

        //
        // static
        //
        public static List<CydaNexUnit> LookupCliUnits()
        {
            // Units come from a fresh Mx5Units rather than this object's manager list, so no
            // CydaNexServers instance is needed. Each device keeps its hardware id, serial number
            // and hex VID/PID; a unit without devices is dropped, and the result is null rather
            // than empty when no unit has any.
            List<CydaNexUnit>   Units = null;
            Mx5Units     MxUnits = new Mx5Units();

            if (MxUnits != null)
            {
                if (MxUnits.UNITS != null)
                {
                    foreach (Mx5Unit Unit in MxUnits.UNITS)
                    {
                        CydaNexUnit CliUnit = null;
                        foreach (Mx5UsbDevice Device in Unit.DEVICES)
                        {
                            CydaNexDevice CliDevice = new CydaNexDevice(Device.RegId);
                            if (CliDevice != null)
                            {
                                CliDevice.HWID = Device.HwId;
                                CliDevice.SN = Device.SN;
                                CliDevice.VIDPID = Device.Vid.ToString("X4") + Device.Pid.ToString("X4");
                                if (CliUnit == null)
                                {
                                    CliUnit = new CydaNexUnit();
                                }
                                CliUnit.Add(CliDevice);
                            }
                        }

                        if (CliUnit != null)
                        {
                            if (Units == null)
                            {
                                Units = new List<CydaNexUnit>();
                            }

                            Units.Add(CliUnit);
                        }
                    }
                }
            }

            return (Units);
        }
    }


    //
    // class CydaNexUI  -  Mx5 client/server API
    //
    public class CydaNexUI
    {
        // members
        private CydaNexServers                       CliServers;
        /// <summary>
        /// CliServers finds and connects devices, while CliClients lists the clients opened through
        /// OpenClient; CloseClient disconnects and removes a client together so the two stay in
        /// step.
        /// </summary>
        private CydaNexService.CydaNexClients         CliClients;

        // constructor
        public CydaNexUI()
        {
            this.CliServers = new CydaNexServers();
            this.CliClients = new CydaNexService.CydaNexClients();
        }

        //
        // active clients
        public CydaNexService.CydaNexClients GetClients()
        {
            return(this.CliClients);
        }

        //
        // server & device recoginition
        //
        public CydaNexServers GetServers()
        {
            return(this.CliServers);
        }

        public CydaNexService.CydaNexClient GetClient(CydaNexDevice CliDevice)
        {
            return (GetClient(CliDevice.SN));
        }

        public CydaNexService.CydaNexClient GetClient(string SN)
        {
            // Returns the first client whose SN equals the given one, or null when none matches or
            // there is no client list.
            if (CliClients.CLIENTS != null)
            {
                foreach (CydaNexService.CydaNexClient CliClient in CliClients.CLIENTS)
                {
                    if (String.Compare(CliClient.SN, SN) == 0)
                    {
                        return(CliClient);
                    }
                }
            }
            return null;
        }

        public List<CydaNexDevice> GetDeviceList()
        {
            return CliServers.LookupDevices();
        }

        public List<CydaNexUnit> GetUnitList()
        {
            // Unit lists come from the static lookup, so they do not depend on which devices this
            // object has connected.
            return CydaNexServers.LookupCliUnits();
        }

        public CydaNexUnit GroupUnits(List<CydaNexUnit> CliUnits)
        {
            return CliServers.GroupUnits(CliUnits);
        }

        public void Refresh()     // device manager
        {
            this.CliServers.Refresh();
        }

        public List<CydaNexUnit> UngroupUnit(CydaNexUnit CliUnit)
        {
            return CliServers.UngroupUnit(CliUnit);
        }

        public byte[] GetSysSettingsFile(CydaNexDevice CliDevice)
        {
            return CliServers.GetSysSettingsFile(CliDevice);
        }

        public Boolean SetSysSettingsFile(CydaNexDevice CliDevice, byte[] SettingsFile)
        {
            return CliServers.SetSysSettingsFile(CliDevice, SettingsFile);
        }

        public byte[] GetAppSettingsFile(CydaNexDevice CliDevice)
        {
            return CliServers.GetAppSettingsFile(CliDevice);
        }

        /// <summary>
        /// This forwards to the application settings setter.
        /// </summary>
        public Boolean SetAppSettingsFile(CydaNexDevice CliDevice, byte[] SettingsFile)
        {
            return CliServers.SetAppSettings(CliDevice, SettingsFile);
        }

        //
        // clients
        //
        public byte[] GetSysSettingsFile(CydaNexService.CydaNexClient CliClient)
        {
            return CliServers.GetSysSettingsFile(CliClient);
        }

        public Boolean SetSysSettingsFile(CydaNexService.CydaNexClient CliClient, byte[] SettingsFile)
        {
            return CliServers.SetSysSettingsFile(CliClient, SettingsFile);
        }

        public byte[] GetAppSettingsFile(CydaNexService.CydaNexClient CliClient)
        {
            return CliServers.GetAppSettingsFile(CliClient);
        }

        public Boolean SetAppSettingsFile(CydaNexService.CydaNexClient CliClient, byte[] SettingsFile)
        {
            return CliServers.SetAppSettings(CliClient, SettingsFile);
        }

        public CydaNexService.CydaNexClient OpenClient(CydaNexDevice CliDevice)
        {
            // At most one client per serial number: if an open client's device has the same SN,
            // null is returned and nothing is connected. Null also comes back when Connect fails,
            // so null alone does not tell the two cases apart.
            if (this.CliClients != null)
            {
                foreach (CydaNexService.CydaNexClient client in this.CliClients.CLIENTS)
                {
                    if (String.Compare(client.DEVICE.SN, CliDevice.SN) == 0)
                    {
                        // device is already open
                        return null;
                    }
                }
            }

            // create cli client
            CydaNexService.CydaNexClient CliClient = new CydaNexService.CydaNexClient(CliDevice);
            CydaNexServer CliServer = this.CliServers.Connect(CliClient.ID);
            if (CliServer != null)
            {
                // The server is bound before the client is listed, so a client added here already
                // has a server for the command helpers to use.
                CliClient.Bind(CliServer);
                this.CliClients.Add(CliClient);

                return CliClient;
            }
            return null;
        }

        public void CloseClient(CydaNexDevice CliDevice)
        {
            if (this.CliClients != null)
            {
                foreach (CydaNexService.CydaNexClient client in this.CliClients.CLIENTS)
                {
                    if (String.Compare(client.SN, CliDevice.SN) == 0)
                    {
                        // Disconnect happens before removal, and the loop breaks right after
                        // Remove so enumeration does not go on over the changed collection. With
                        // no match nothing is closed.
                        this.CliServers.Disconnect(client.ID);
                        this.CliClients.Remove(client);
                        break;
                    }
                }
            }
        }

        public static CydaNexDevice GetDeviceByID(List<CydaNexDevice> Devices, string Id)
        {
            // A null list or id gives null; otherwise the first device whose ID equals Id, or
            // null.
            if ((Devices != null) && (Id != null))
            {
                foreach (CydaNexDevice Device in Devices)
                {
                    if (String.Compare(Device.ID, Id) == 0)
                    {
                        return(Device);
                    }
                }
            }
            return null;
        }

        public static CydaNexDevice GetDeviceBySN(List<CydaNexDevice> Devices, string Sn)
        {
            if ((Devices != null) && (Sn != null))
            {
                foreach (CydaNexDevice Device in Devices)
                {
                    if (String.Compare(Device.SN, Sn) == 0)
                    {
                        return (Device);
                    }
                }
            }
            return null;
        }


        //
        // command/event/response
        //
        public static Boolean CmdRespEvent(CydaNexService.CydaNexClient Client, CydaNexCmd Cmd, out CydaNexResp Resp, TimeSpan TimeOut)
        {
            // Runs a command to completion: start it once, then poll until a response arrives.
            // Each inner call restarts its own timer and returns early on an event with no
            // response, so every event grants a fresh TimeOut window; those events are taken from
            // the server and not returned. Example: with a 2 s TimeOut and an event at 1.5 s, the
            // next inner call can wait up to 2 s more.
            Resp = null;

            CydaNexEvent Event = null;

            if (CmdRespStart(Client, Cmd, out Resp, out Event, TimeOut))
            {
                // If an inner call times out without a response, it stops the server and returns
                // false. This loop then gives up and returns false as well.
                while (Resp == null)
                {
                    if (CmdRespEvent(Client, Cmd, out Resp, out Event, TimeOut) == false)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        private static Boolean CmdRespStart(CydaNexService.CydaNexClient Client, CydaNexCmd Cmd, out CydaNexResp Resp, out CydaNexEvent Event, TimeSpan TimeOut)
        {
            // Start replaces the server's command and starts its thread before any polling begins.
            Start(Client, Cmd);

            return(CmdRespEvent(Client, Cmd, out Resp, out Event, TimeOut));
        }

        private static Boolean CmdRespEvent(CydaNexService.CydaNexClient Client, CydaNexCmd Cmd, out CydaNexResp Resp, out CydaNexEvent Event, TimeSpan TimeOut)
        {
            Resp = null;
            Event= null;

            // The loop polls without sleeping, and events are checked before the response, so a
            // waiting event is returned first even when the response is also ready.
            DateTime StartTime = DateTime.Now;

            do
            {
                // event
                if (GetEvent(Client, out Event))
                {
                    if (Event != null)
                    {
                        return true;
                    }
                }

                // resp
                if (GetResp(Client, out Resp))
                {
                    // GetResp can report true with an empty slot, as when the command ended
                    // without a response; only a non-null response stops the command and ends the
                    // call, otherwise polling goes on until the timeout.
                    if (Resp != null)
                    {
                        Stop(Client);
                        return true;
                    }
                }

                DateTime CurrentTime = DateTime.Now;
                TimeSpan ElapseTime = CurrentTime.Subtract(StartTime);
                // Example: with a 500 ms TimeOut a check at 499 ms keeps polling, and the first
                // check at or after 500 ms leaves the loop.
                if (ElapseTime.TotalMilliseconds >= TimeOut.TotalMilliseconds)
                {
                    break;
                }

            } while (true);
            
            // On timeout the command is stopped before false is returned, which waits for its
            // thread to end and clears the server's command.
            Stop(Client);
            return false;
        }

        private static void Start(CydaNexService.CydaNexClient Client, CydaNexCmd Cmd)
        {
            // These helpers act on the server bound to the client in OpenClient.
            Client.SERVER.Start(Cmd);
        }

        private static void Stop(CydaNexService.CydaNexClient Client)
        {
            Client.SERVER.Stop();
        }

        private static Boolean GetResp(CydaNexService.CydaNexClient Client, out CydaNexResp Resp)
        {
            return (Client.SERVER.GetResp(out Resp));
        }

        private static Boolean GetEvent(CydaNexService.CydaNexClient Client, out CydaNexEvent Event)
        {
            return (Client.SERVER.GetEvent(out Event));
        }
    }

    //
    // Mx5Unit
    //
    public class CydaNexUnit
    {
        // members
        private string                          UnitName;
        /// <summary>
        /// The device list is created on the first Add, so CLIDEVICES stays null for a unit that
        /// was never given a device.
        /// </summary>
        private List<CydaNexDevice>              CliDevices;

        public CydaNexUnit()
        {
            this.UnitName = "Unknown";
            this.CliDevices = null;
        }

        public List<CydaNexDevice> CLIDEVICES
        {
            get { return this.CliDevices; }
        }

        public void Add(CydaNexDevice CliDevice)
        {
            if (this.CliDevices == null)
            {
                this.CliDevices = new List<CydaNexDevice>();
            }

            this.CliDevices.Add(CliDevice);
        }

        public void Remove(CydaNexDevice CliDevice)
        {
            if (this.CliDevices != null)
            {
                this.CliDevices.Remove(CliDevice);
            }
        }

        public string GetName(Mx5XmlConfig XmlConfig)
        {
            if (this.CliDevices == null)
            {
                return String.Empty;
            }

            string strDevName;

            if (this.CliDevices.Count == 1)
            {
                // A single device is named by its hardware id first and by its VID/PID string only
                // when that lookup gives null or an empty string.
                strDevName = XmlConfig.GetDeviceName(this.CliDevices[0].HWID);
                if ((strDevName == null) || (strDevName == String.Empty))
                {
                    strDevName = XmlConfig.GetDeviceName(this.CliDevices[0].VIDPID);
                }
            }
            else
            {
                // With more than one device only the first two are used, as a pair, with the same
                // hardware-id-then-VID/PID fallback.
                strDevName = XmlConfig.GetDeviceName(this.CliDevices[0].HWID, this.CliDevices[1].HWID);
                if ((strDevName == null) || (strDevName == String.Empty))
                {
                    strDevName = XmlConfig.GetDeviceName(this.CliDevices[0].VIDPID, this.CliDevices[1].VIDPID);
                }
            }
            return strDevName;
        }

        public string GetImage(Mx5XmlConfig XmlConfig)
        {
            if (this.CliDevices == null)
            {
                return String.Empty;
            }

            if (this.CliDevices.Count == 1)
            {
                if (this.CliDevices[0].HWID == null)
                {
                    // Without a hardware id the image is looked up by the VID/PID text read as a
                    // hex number; "000A00FF" becomes 655615.
                    return XmlConfig.GetDeviceImage(Convert.ToUInt32(CliDevices[0].VIDPID, 16));
                }
                // Hardware ids of length 3 or of 6 and more are used directly; lengths 0 to 2, 4
                // and 5 fall back to VID/PID, so a 5-byte id uses VID/PID while a 3-byte or 6-byte
                // id is passed as is.
                if ((this.CliDevices[0].HWID.Length != 3) && (this.CliDevices[0].HWID.Length < 6))
                {
                    return XmlConfig.GetDeviceImage(Convert.ToUInt32(CliDevices[0].VIDPID, 16));
                }
                return XmlConfig.GetDeviceImage(this.CliDevices[0].HWID);
            }
            else
            {
                // For several devices only the first two hardware ids are passed, with no VID/PID
                // fallback.
                return XmlConfig.GetDeviceImage(this.CliDevices[0].HWID, this.CliDevices[1].HWID);
            }
        }

        public string GetImageKey(Mx5XmlConfig XmlConfig)
        {
            string imagePath;

            // The key is the image path's file name without extension, so "images/reader.png"
            // gives "reader"; a unit without devices yields an empty path and therefore an empty
            // key.
            imagePath = GetImage(XmlConfig);
            if (imagePath != null)
            {
                return System.IO.Path.GetFileNameWithoutExtension(imagePath);
            }
            return String.Empty;
        }
    }
}
