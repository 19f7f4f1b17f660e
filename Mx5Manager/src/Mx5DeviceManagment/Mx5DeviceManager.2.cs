/*
 * Wraps one attached Mx5UsbDevice. Open clears its virtual serial port buffers and opens the
 * device handle (Posh). When the interface type is 1 it attaches a serial master; otherwise it
 * attaches a BL3 master and loads the system and application profile files into
 * Mx5ProfileManagers. Most later calls go straight to DraveDorApi with the BL3 master, so they
 * need a successful Open on the BL3 path, while SRLMASTER and refreshSrlProfile serve the serial
 * path. The hardware ID and group ID helpers read and write profile 0x1001 in both the app and
 * system stores, and the static helpers convert between Mx5BL3Profile records and typed Mx5Setting
 * objects.
 */
using System;
using System.Collections.Generic;

using System.IO.Ports;

using Mx5Cpp;
using DraveDor;
using GlobalSerialPorts = DraveDor.GlobalSerialPorts;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Protocol;
using DraveDor.Mx5Security;

using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5FMD;
using Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager;

namespace Mx5Manager.Mx5DeviceManagment
{
    public class Mx5DeviceManager
    {
        /// <summary>
        /// Device supplied at construction; Open and the hardware ID helpers write its SN and HwId.
        /// </summary>
        private Mx5UsbDevice Device;
        /// <summary>
        /// Device handle from DraveDorApi.OpenPosh; null until Open succeeds and again after Close.
        /// DecryptFlash reads replies from it directly.
        /// </summary>
        private Mx5UsbPosh Posh;
        /// <summary>
        /// Set only on the non-serial path of Open; getMaster reports 1 while it is non-null.
        /// </summary>
        private Mx5Bl3Master BL3Master;
        /// <summary>
        /// Set only when the interface type is 1; Open always stores a K9JSrlMaster here.
        /// </summary>
        private Mx5SrlMaster SrlMaster;
        /// <summary>
        /// Settings view bound to SrlMaster; refreshSrlProfile rebinds it after the device settings
        /// are read again.
        /// </summary>
        private Mx5SRLProfile SrlProfile;
        /// <summary>
        /// Cached system and application profile files read at Open and Reload on the BL3 path; the
        /// Retrieve/Update file accessors work on this object.
        /// </summary>
        private Mx5ProfileManagers ProfileManagers;

        public Mx5DeviceManager(Mx5UsbDevice Device)
        {
            this.Device = Device;
            Posh = null;
            BL3Master = null;
            SrlMaster = null;
            ProfileManagers = null;
        }
        public Mx5UsbDevice DEVICE { get { return Device; } }
        /// <summary>
        /// Yields the serial master only when it is a K9JSrlMaster, else null; Mx5DeviceManagers
        /// uses a non-null value to spot managers opened on the serial path.
        /// </summary>
        public K9JSrlMaster SRLMASTER
        {
            get
            {
                if (SrlMaster is K9JSrlMaster)
                {
                    return (K9JSrlMaster)SrlMaster;
                }
                return null;
            }
        }

        /// <summary>
        /// Discards pending input and output on the device's virtual COM ports at interface indexes
        /// 1 to 3, and also at index 0 when the handle's IfNo is 32 or more. Ports that
        /// GlobalSerialPorts does not return, or that are not open, are left alone.
        /// </summary>
        public static void clearVrsChannels(Mx5UsbDevice Device)
        {
            // clear VCP RX and TX buffer
            int i = 1;
            if (Device.GetPosh().IfNo >= 32)
            {
                i = 0;
            }
            for (; i < 4; i++)
            {
                string PortName = Device.GetComPortName(i);
                // Names that are empty or lack "COM" are skipped.
                if (PortName != string.Empty && PortName.Contains("COM") == true)
                {
                    // "系统处理通道(COM22)"
                    int StartIdx = PortName.IndexOf("(") + 1;
                    // The port name is the text inside the first parentheses: for "Channel(COM22)"
                    // StartIdx is 8 and EndIdx 13, giving "COM22". Without "(" StartIdx becomes 0
                    // and EndIdx -1, so the whole name is looked up.
                    int EndIdx = PortName.IndexOf(")");
                    SerialPort port = GlobalSerialPorts.GlobalSerialPort.GetSerialPort(EndIdx > StartIdx ? PortName.Substring(StartIdx, EndIdx - StartIdx) : PortName);
                    if (port != null && port.IsOpen)
                    {
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the static overload this never checks IfNo; the name parsing and buffer
        /// discarding are the same.
        /// </summary>
        public void clearVrsChannels()
        {
            // clear VCP RX and TX buffer
            for (int i = 1; i < 4; i++) // skip index 0 (System Handle Channel)
            {
                string PortName = Device.GetComPortName(i);
                if (PortName != string.Empty && PortName.Contains("COM") == true)
                {
                    // "系统处理通道(COM22)"
                    int StartIdx = PortName.IndexOf("(") + 1;
                    int EndIdx = PortName.IndexOf(")");
                    SerialPort port = GlobalSerialPorts.GlobalSerialPort.GetSerialPort(EndIdx > StartIdx ? PortName.Substring(StartIdx, EndIdx - StartIdx) : PortName);
                    if (port != null && port.IsOpen)
                    {
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the handle cannot be opened. The port buffers are cleared before the
        /// handle opens, so bytes left on the virtual ports are dropped first.
        /// </summary>
        public bool Open()
        {
            clearVrsChannels(Device);
            Posh = DraveDorApi.OpenPosh(Device);
            if (Posh == null)
            {
                return false;
            }
            Device.SN = Posh.SerialNumber;
            // Interface type 1 takes the serial path: the tied master's communication object is
            // wrapped again in a K9JSrlMaster, a profile view is bound to it and the device's HwId
            // is read from it. Any other type takes the BL3 path.
            if (Posh.getIf().Type == 1)
            {
                Mx5SrlMaster master = DraveDorApi.TieSrlMaster(Posh);
                SrlMaster = new K9JSrlMaster(master.MX5COMM);
                SrlProfile = new Mx5SRLProfile(SrlMaster);
                Device.HwId = SrlMaster.getHWID();
            }
            else
            {
                // If reading the profile files throws IndexOutOfRangeException, Close unties the
                // master and closes the handle before the exception is rethrown, so a failed Open
                // leaves no master attached.
                try
                {
                    BL3Master = DraveDorApi.TieBL3Master(Posh);
                    byte[] SysFile = DraveDorApi.GetSysProfileFile(BL3Master);
                    byte[] AppFile = DraveDorApi.GetAppProfileFile(BL3Master);
                    ProfileManagers = new Mx5ProfileManagers(SysFile, AppFile);
                }
                catch (IndexOutOfRangeException)
                {
                    Close();
                    throw;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads both profile files from the device again and rebuilds the cache; it uses
        /// BL3Master, so it only works after a BL3-path Open. SaveAppSettings calls it so that the
        /// cache matches what was written.
        /// </summary>
        public void Reload()
        {
            byte[] SysFile = DraveDorApi.GetSysProfileFile(BL3Master);
            byte[] AppFile = DraveDorApi.GetAppProfileFile(BL3Master);
            ProfileManagers = new Mx5ProfileManagers(SysFile, AppFile);
        }
        /// <summary>
        /// The masters are untied before the handle they were tied through is closed. Afterwards
        /// the master, handle and profile cache fields are null, while SrlProfile keeps its last
        /// value.
        /// </summary>
        public void Close()
        {
            // Recovery slot
            if (BL3Master != null)
            {
                DraveDorApi.UntieMaster(BL3Master);
            }
            if (SrlMaster != null)
            {
                DraveDorApi.UntieMaster(SrlMaster);
            }
            BL3Master = null;
            SrlMaster = null;

            // Close posh
            DraveDorApi.ClosePosh(Posh);
            Posh = null;
            ProfileManagers = null;
        }
        /// <summary>
        /// Returns 1 for the BL3 path, 2 for the serial path and -1 when neither master is
        /// attached; BL3 is checked first.
        /// </summary>
        public int getMaster()
        {
            if (BL3Master != null)
            {
                return 1;
            }
            if (SrlMaster != null)
            {
                return 2;
            }
            return -1;
        }
        /// <summary>
        /// Reads the serial number from the open handle rather than from Device.SN; null when the
        /// handle is not open.
        /// </summary>
        public string GetSN()
        {
            if (Posh != null)
            {
                return Posh.SerialNumber;
            }
            return null;
        }
        /// <summary>
        /// Vid then Pid as uppercase hex padded to four digits each; for example, Vid 0x1A and Pid
        /// 0x904F give "001A904F".
        /// </summary>
        public string GetVidPid()
        {
            if (Device != null)
            {
                return Device.Vid.ToString("X4") + Device.Pid.ToString("X4");
            }
            return null;
        }
        public string GetComPortName(byte if_no)
        {
            return Device.GetComPortName(if_no);
        }
        
        public Mx5SRLProfile getSrlProfile()
        {
            return this.SrlProfile;
        }
        /// <summary>
        /// Serial path only: the serial master fetches its current settings, then SrlProfile is
        /// bound to it again so that it reflects them.
        /// </summary>
        public void refreshSrlProfile() {
            this.SrlMaster.getCurrentSettings();
            this.SrlProfile.BindMaster(this.SrlMaster);
        }
        #region System
        /// <summary>
        /// A K9JSrlMaster answers directly. Otherwise DraveDorApi.IsBootload judges bootloader mode
        /// from the VID/PID string, which also works for a manager that is not open.
        /// </summary>
        public bool ISBOOTLOAD
        {
            get
            {
                if (SrlMaster is K9JSrlMaster)
                {
                    return ((K9JSrlMaster)SrlMaster).ISBOOTLOAD;
                }
                return DraveDorApi.IsBootload(GetVidPid());
            }
        }
        public void Jmp2Bl3()
        {
            DraveDorApi.Jmp2Bl3(BL3Master);
        }
        public void Jmp2App()
        {
            DraveDorApi.Jmp2App(BL3Master);
        }
        /// <summary>
        /// These four accessors use the cache built at Open/Reload, so ProfileManagers must be
        /// non-null, which holds only after a BL3-path Open.
        /// </summary>
        public byte[] RetrieveSysFile()
        {
            return ProfileManagers.SYSFILE;
        }
        public void UpdateSysFile(byte[] file)
        {
            ProfileManagers.SYSFILE = file;
        }
        public byte[] RetrieveAppFile()
        {
            return ProfileManagers.APPFILE;
        }
        public void UpdateAppFile(byte[] file)
        {
            ProfileManagers.APPFILE = file;
        }
        public byte[] AdmGetHwId()
        {
            return DraveDorApi.AdmGetHwId(BL3Master);
        }
        public void AdmEraseAll()
        {
            DraveDorApi.AdmEraseAll(BL3Master);
        }
        /// <summary>
        /// App profiles are removed before system profiles, and both results are ignored.
        /// </summary>
        public void ClearAll()
        {
            DraveDorApi.RemoveAllAppProfiles(BL3Master);
            DraveDorApi.RemoveAllSysProfiles(BL3Master);
        }
        public Mx5BL3Profile GetSysProfile(ushort Id)
        {
            return DraveDorApi.GetSysProfile(BL3Master, Id);
        }
        public Mx5BL3Profile GetAppProfile(ushort Id)
        {
            return DraveDorApi.GetAppProfile(BL3Master, Id);
        }
        public bool SetSysProfile(Mx5BL3Profile Profile)
        {
            return DraveDorApi.SetSysProfile(BL3Master, Profile);
        }
        public bool ClearSysProfiles()
        {
            return DraveDorApi.RemoveAllSysProfiles(BL3Master);
        }
        public bool SetAppProfile(Mx5BL3Profile Profile)
        {
            return DraveDorApi.SetAppProfile(BL3Master, Profile);
        }
        public bool ClearAppProfiles()
        {
            return DraveDorApi.RemoveAllAppProfiles(BL3Master);
        }
        /// <summary>
        /// Looks up profile 0x1001, which Profiles2Settings maps to Mx5SettingHwId, in the app
        /// store first. Only in bootloader mode does it fall back to the system store and then to
        /// the raw ID from AdmGetHwId, wrapped as a TLV with tag 0x24 and the raw length; that
        /// built profile is not written back. Any value found is copied to Device.HwId, and the
        /// result is null when every source fails.
        /// </summary>
        public Mx5BL3Profile RetrieveHwId()
        {
            Mx5BL3Profile Profile = GetAppProfile(0x1001);
            if (Profile == null && ISBOOTLOAD == true)
            {
                Profile = GetSysProfile(0x1001);
                if (Profile == null)
                {
                    byte[] HwId = AdmGetHwId();
                    if (HwId != null)
                    {
                        Profile = new Mx5BL3Profile(new Mx5BL3ProfileID((ushort)0x1001), new Mx5TLV((byte)0x24, (byte)HwId.Length, HwId));
                    }
                }
            }
            if (Profile != null)
            {
                Device.HwId = Profile.VAL.V;
            }
            return Profile;
        }
        /// <summary>
        /// Writes the app copy first and returns false if that fails. Device.HwId is updated as
        /// soon as the app write succeeds; in bootloader mode the system copy is then written and
        /// its result is returned.
        /// </summary>
        public bool UpdateHwId(Mx5BL3Profile HwId)
        {
            if (SetAppProfile(HwId) == true)
            {
                Device.HwId = HwId.VAL.V;
                if (ISBOOTLOAD == true)
                {
                    return SetSysProfile(HwId);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Normalises the ID to exactly 14 bytes before storing it: shorter input is zero-padded,
        /// longer input is cut to its first 14 bytes, and input under 2 bytes is rejected with
        /// false.
        /// </summary>
        public bool SaveHwId(byte[] HwId)
        {
            if (HwId.Length >= 2)
            {
                byte[] NewHwId = new byte[14];
                if (HwId.Length < NewHwId.Length)
                {
                    Array.Copy(HwId, NewHwId, HwId.Length);
                    for (int i = HwId.Length; i < NewHwId.Length; i++)
                    {
                        NewHwId[i] = 0x00;
                    }
                    // A 2-byte ID also gets ASCII '1','8','0','0' in bytes 2 to 5, so {0xAA,0xBB}
                    // becomes AA BB 31 38 30 30 followed by eight zero bytes.
                    if (HwId.Length == 2)
                    {
                        NewHwId[2] = (byte)'1';
                        NewHwId[3] = (byte)'8';
                        NewHwId[4] = (byte)'0';
                        NewHwId[5] = (byte)'0';
                    }
                }
                else
                {
                    Array.Copy(HwId, NewHwId, NewHwId.Length);
                }
                // Wrapped as profile 0x1001 with TLV tag 0x24 and length 14, the same shape
                // RetrieveHwId builds from the raw ID.
                Mx5BL3Profile Profile = new Mx5BL3Profile(new Mx5BL3ProfileID((ushort)0x1001), new Mx5TLV((byte)0x24, (byte)NewHwId.Length, NewHwId));
                return UpdateHwId(Profile);
            }
            return false;
        }
        /// <summary>
        /// The group ID is bytes 6 to 9 of the hardware ID value; for a 14-byte ID the result is
        /// V[6], V[7], V[8], V[9]. Values shorter than 10 bytes give null, as does a manager
        /// without a BL3 master.
        /// </summary>
        public byte[] RetrieveGroupId()
        {
            byte[] GroupId = null;
            if (BL3Master != null)
            {
                Mx5BL3Profile Profile = RetrieveHwId();
                if (Profile != null && Profile.VAL.L >= 10)
                {
                    GroupId = new byte[4];
                    Array.Copy(Profile.VAL.V, 6, GroupId, 0, 4);
                }
            }
            return GroupId;
        }
        /// <summary>
        /// Copies the current hardware ID value and overwrites bytes 6 to 9 with the first four
        /// bytes of GroupId, which must hold at least four. The profile is then passed by ref to
        /// Mx5BL3Profile.Update with the new value and stored through UpdateHwId. Returns false
        /// when no ID of at least 10 bytes exists; unlike RetrieveGroupId, BL3Master is not checked
        /// first.
        /// </summary>
        public bool UpdateGroupId(byte[] GroupId)
        {
            Mx5BL3Profile Profile = RetrieveHwId();
            if (Profile != null && Profile.VAL.L >= 10)
            {
                byte[] NewHwId = new byte[Profile.VAL.L];
                Array.Copy(Profile.VAL.V, NewHwId, Profile.VAL.L);
                Array.Copy(GroupId, 0, NewHwId, 6, 4);
                Mx5BL3Profile.Update(ref Profile, NewHwId);
                return UpdateHwId(Profile);
            }
            return false;
        }
        /// <summary>
        /// Returns true whatever happens on the device; any result of Led01 is not used.
        /// </summary>
        public bool LedOn()
        {
            DraveDorApi.Led01(BL3Master, true);
            return true;
        }
        public bool LedOff()
        {
            DraveDorApi.Led01(BL3Master, false);
            return true;
        }
        public bool Led()
        {
            return true;
        }

        public bool BeepOn()
        {
            return true;
        }
        public bool BeepOff()
        {
            return true;
        }
        public bool Beep()
        {
            // Returns true without checking any result from the device.
            DraveDorApi.Beep(BL3Master, 500, 500, 1, 0);
            return true;
        }
        /// <summary>
        /// Both overloads pass their flags unchanged to DraveDorApi.FlashLED along with the BL3
        /// master.
        /// </summary>
        public void FlashLED(bool oo) 
        {
            DraveDorApi.FlashLED(this.BL3Master, oo);
        }
        public void FlashLED(bool oo, bool oo2)
        {
            DraveDorApi.FlashLED(this.BL3Master, oo, oo2);
        }
        #endregion
        #region Seting transform
        /// <summary>
        /// Builds a typed Mx5Setting for each profile whose ID appears in the switch and keeps the
        /// input order; profiles with any other ID are dropped. The result is null, never an empty
        /// list, when the input is null, empty or has no known ID.
        /// </summary>
        public static List<Mx5Setting> Profiles2Settings(List<Mx5BL3Profile> Profiles)
        {
            List<Mx5Setting> Settings = null;
            if (Profiles != null)
            {
                foreach (Mx5BL3Profile Profile in Profiles)
                {
                    Mx5Setting Setting = null;
                    switch (Profile.ID)
                    {
                        case 0x1001:
                            Setting = new Mx5SettingHwId(Profile);
                            break;
                        case 0x3300:
                            Setting = new Mx5SettingJump(Profile);
                            break;
                        case 0x4100:
                            Setting = new Mx5SettingVidPid(Profile);
                            break;
                        case 0x3203:
                            Setting = new Mx5SettingCrc32Validation(Profile);
                            break;
                        case 0x3000:
                            Setting = new Mx5SettingBl3Id(Profile);
                            break;
                        case 0x4000:
                            Setting = new Mx5SettingAppId(Profile);
                            break;
                        case 0x4001:
                            Setting = new Mx5SettingAppName(Profile);
                            break;
                        case 0x4200:
                            Setting = new Mx5SettingFn(Profile);
                            break;
                        case 0x4300:
                            Setting = new Mx5SettingIf(Profile);
                            break;
                        case 0x4400:
                            Setting = new Mx5SettingCn(Profile);
                            break;
                        case 0x4003:
                            Setting = new Mx5SettingVidPidList1(Profile);
                            break;
                        case 0x4004:
                            Setting = new Mx5SettingVidPidList2(Profile);
                            break;
                        case 0x5200:
                            Setting = new Mx5SettingMsrRead(Profile);
                            break;
                        case 0x5201:
                            Setting = new Mx5SettingMsrDump(Profile);
                            break;
                        case 0x5221:
                            Setting = new Mx5SettingMsrSs(Profile);
                            break;
                        case 0x5222:
                            Setting = new Mx5SettingMsrEs(Profile);
                            break;
                        case 0x5223:
                            Setting = new Mx5SettingMsrCr(Profile);
                            break;
                        case 0x540F:
                            Setting = new Mx5SettingBarcodeDaylight(Profile);
                            break;
                        case 0x5420:
                            Setting = new Mx5SettingBarcodeFormat(Profile);
                            break;
                        case 0x5400:
                            Setting = new Mx5SettingBarcodeConfig1(Profile);
                            break;
                        case 0x5401:
                            Setting = new Mx5SettingBarcodeConfig2(Profile);
                            break;
                        case 0x5410:
                            Setting = new Mx5SettingBarcodeConfig1Ex(Profile);
                            break;
                        case 0x5411:
                            Setting = new Mx5SettingBarcodeConfig2Ex(Profile);
                            break;
                        case 0x5421:
                            Setting = new Mx5SettingBarcodeSs(Profile);
                            break;
                        case 0x5422:
                            Setting = new Mx5SettingBarcodeEs(Profile);
                            break;
                        case 0x5423:
                            Setting = new Mx5SettingBarcodeCr(Profile);
                            break;
                        case 0x5302:
                            Setting = new Mx5SettingRfidCali(Profile);
                            break;
                        case 0x5304:
                            Setting = new Mx5SettingRfidDataFormat(Profile);
                            break;
                        case 0x5305:
                            Setting = new Mx5SettingRfidDataPadding(Profile);
                            break;
                        case 0x5301:
                            Setting = new Mx5SettingRfidDump(Profile);
                            break;
                        case 0x5300:
                            Setting = new Mx5SettingRfidOps(Profile);
                            break;
                        case 0x5303:
                            Setting = new Mx5SettingRfidRead(Profile);
                            break;
                        case 0x5314:
                            Setting = new Mx5SettingEmDataFormat(Profile);
                            break;
                        case 0x5315:
                            Setting = new Mx5SettingEmDataPadding(Profile);
                            break;
                        case 0x5311:
                            Setting = new Mx5SettingEmDump(Profile);
                            break;
                        case 0x5310:
                            Setting = new Mx5SettingEmOps(Profile);
                            break;
                        case 0x5500:
                            Setting = new Mx5SettingScConf(Profile);
                            break;
                        case 0x5001:
                            Setting = new Mx5SettingPeriphrals(Profile);
                            break;
                        case 0x5102:
                            Setting = new Mx5SettingCharCase(Profile);
                            break;
                        case 0x4F00:
                            Setting = new Mx5SettingFlasherCounters(Profile);
                            break;
                        case 0x4F01:
                            Setting = new Mx5SettingFlasherFwInfo(Profile);
                            break;
                        case 0x4F02:
                            Setting = new Mx5SettingFlasherChallenge(Profile);
                            break;
                        case 0x3204:
                            Setting = new Mx5SettingCodeCertificate(Profile);
                            break;
                        case 0x5480:
                            Setting = new Mx5SettingQuickSet(Profile);
                            break;
                    }
                    if (Setting != null)
                    {
                        if (Settings == null)
                        {
                            Settings = new List<Mx5Setting>();
                        }
                        Settings.Add(Setting);
                    }
                }
            }
            return Settings;
        }
        /// <summary>
        /// Produces one profile per setting through GetProfile, in order; the result is null for a
        /// null or empty list.
        /// </summary>
        public static List<Mx5BL3Profile> Settings2Profiles(List<Mx5Setting> Settings)
        {
            List<Mx5BL3Profile> Profiles = null;
            if (Settings != null)
            {
                foreach (Mx5Setting Setting in Settings)
                {
                    if (Profiles == null)
                    {
                        Profiles = new List<Mx5BL3Profile>();
                    }
                    Profiles.Add(Setting.GetProfile());
                }
            }
            return Profiles;
        }
        /// <summary>
        /// Writes the system profiles one by one and stops at the first failure, leaving earlier
        /// ones written. Null or empty input writes nothing and returns true.
        /// </summary>
        public bool SaveSysSettings(List<Mx5Setting> Settings)
        {
            List<Mx5BL3Profile> Profiles = Settings2Profiles(Settings);
            if (Profiles != null)
            {
                foreach (Mx5BL3Profile Profile in Profiles)
                {
                    if (SetSysProfile(Profile) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Works like SaveSysSettings but for the app store, and reloads the cached profile files
        /// once every write has succeeded. A failure returns before Reload, so the cache can differ
        /// from the device.
        /// </summary>
        public bool SaveAppSettings(List<Mx5Setting> Settings)
        {
            List<Mx5BL3Profile> Profiles = Settings2Profiles(Settings);
            if (Profiles != null)
            {
                foreach (Mx5BL3Profile Profile in Profiles)
                {
                    if (SetAppProfile(Profile) == false)
                    {
                        return false;
                    }
                }
                Reload();
            }
            return true;
        }
        public void UpdateSettings()
        {
        }
        /// <summary>
        /// Groups the pool's settings by KEY.ID into an ArrayList of List&lt;Mx5Setting&gt;, one
        /// list per distinct ID in order of first appearance; entries with IDs A, B, A give [[A,
        /// A], [B]]. Returns null when the pool is null or empty.
        /// </summary>
        static System.Collections.ArrayList BuildSettingListArray(Dictionary<Mx5SettingKey, Mx5Setting> SettingsPool)
        {
            System.Collections.ArrayList SettingArray = null;
            if (SettingsPool != null)
            {
                foreach (KeyValuePair<Mx5SettingKey, Mx5Setting> Setting in SettingsPool)
                {
                    // SearchList returns true when no group for this ID exists yet, so each ID is
                    // collected only once.
                    if (SearchList(SettingArray, Setting.Value) == true)
                    {
                        List<Mx5Setting> SettingList = GetSettingList(SettingsPool, Setting.Key);
                        if (SettingList != null)
                        {
                            if (SettingArray == null)
                            {
                                SettingArray = new System.Collections.ArrayList();
                            }
                            SettingArray.Add(SettingList);
                        }
                    }
                }
            }
            return SettingArray;
        }
        /// <summary>
        /// Returns true when the ID is absent, including for a null or empty ArrayList, and false
        /// when some group's first setting has that ID. Checking only element 0 is enough because
        /// each group holds settings with a single ID.
        /// </summary>
        static bool SearchList(System.Collections.ArrayList al, ushort Id)
        {
            if (al != null && al.Count != 0)
            {
                foreach (List<Mx5Setting> SettingList in al)
                {
                    if (SettingList[0].KEY.ID == Id)
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }
        static bool SearchList(System.Collections.ArrayList al, Mx5Setting Setting)
        {
            return SearchList(al, Setting.KEY.ID);
        }
        /// <summary>
        /// Scans the whole pool and collects every setting with the given ID; null when none match.
        /// The pool must not be null.
        /// </summary>
        static List<Mx5Setting> GetSettingList(Dictionary<Mx5SettingKey, Mx5Setting> SettingsPool, ushort Id)
        {
            List<Mx5Setting> SettingList = null;
            foreach (KeyValuePair<Mx5SettingKey, Mx5Setting> Setting in SettingsPool)
            {
                if (Setting.Key.ID == Id)
                {
                    if (SettingList == null)
                    {
                        SettingList = new List<Mx5Setting>();
                    }
                    SettingList.Add(Setting.Value);
                }
            }
            return SettingList;
        }
        static List<Mx5Setting> GetSettingList(Dictionary<Mx5SettingKey, Mx5Setting> SettingsPool, Mx5SettingKey Key)
        {
            return GetSettingList(SettingsPool, Key.ID);
        }
        #endregion
        /// <summary>
        /// Prepares the device for flashing. It deletes system profiles 0x3203 and 0x3300 (mapped
        /// to the Crc32Validation and Jump settings by Profiles2Settings), wipes all app profiles
        /// and writes the hardware ID back. Any failed step returns false, and the FMD argument is
        /// not read.
        /// </summary>
        public bool PreUpgrade(Mx5FmdFile Fmd)
        {
            if (DraveDorApi.DelSysProfile(BL3Master, (ushort)0x3203) == false)
            {
                return false;
            }
            if (DraveDorApi.DelSysProfile(BL3Master, (ushort)0x3300) == false)
            {
                return false;
            }
            // The app copy of the ID is read before the wipe so that it survives it. If there was
            // none, RetrieveHwId runs after the wipe and, in bootloader mode, falls back to the
            // system copy or to AdmGetHwId.
            Mx5BL3Profile HwId = DraveDorApi.GetAppProfile(BL3Master, (ushort)0x1001);
            if (DraveDorApi.RemoveAllAppProfiles(BL3Master) == false)
            {
                return false;
            }
            if (HwId == null)
            {
                HwId = RetrieveHwId();
            }
            if (HwId != null && DraveDorApi.SetAppProfile(BL3Master, HwId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes Data at Addr, then has the device compute a CRC32 over the same range and
        /// compares it with Mx5CRC32 over Data. Short-circuit evaluation fetches the CRC only if
        /// the burn succeeded, and any failing step gives false.
        /// </summary>
        public bool BurnFlash(uint Addr, byte[] Data)
        {
            UInt32 Crc32;
            return DraveDorApi.BurnFlash(BL3Master, Addr, Data) &&
                DraveDorApi.GetFlashCrc32(BL3Master, Addr, Data.Length, out Crc32) &&
                Mx5CRC32.CRC32(Data) == Crc32;
        }

        public bool GetFlashCrc32(uint Addr, int Size, out UInt32 Crc32)
        {
            return DraveDorApi.GetFlashCrc32(BL3Master, Addr, Size, out Crc32);
        }

        /// <summary>
        /// Success means any response arrives within 300000 ms (five minutes); the content of the
        /// response is not checked.
        /// </summary>
        public bool DecryptFlash(uint Addr, uint Offset, int Size, Mx5TDesCertificate Cert)
        {
            // Send the TLV instead of collecting response
            DraveDorApi.DecryptFlash(BL3Master, Addr, Offset, Size, Cert);
            return Posh.Recv(300000u) != null;
        }
        /// <summary>
        /// Same as the overload above but with a caller-supplied timeout; the int is cast to uint,
        /// so a negative value becomes a very large timeout.
        /// </summary>
        public bool DecryptFlash(uint Addr, uint Offset, int Size, int timeoutMs, Mx5TDesCertificate Cert)
        {
            // Send the TLV instead of collecting response
            DraveDorApi.DecryptFlash(BL3Master, Addr, Offset, Size, Cert);
            return Posh.Recv((uint)timeoutMs) != null;
        }
        /// <summary>
        /// Finishes an upgrade after PreUpgrade removed system profiles 0x3203 and 0x3300. It
        /// copies the app hardware ID profile into the system store, then writes the CRC32 and jump
        /// profiles supplied by the FMD file. It stops with false at the first failure, including
        /// when the app ID is missing.
        /// </summary>
        public bool PostUpgrade(Mx5FmdFile Fmd)
        {
            Mx5BL3Profile HwId = DraveDorApi.GetAppProfile(BL3Master, (ushort)0x1001);
            if (HwId == null)
            {
                return false;
            }
            if (DraveDorApi.SetSysProfile(BL3Master, HwId) == false)
            {
                return false;
            }
            if (DraveDorApi.SetSysProfile(BL3Master, Fmd.GetCrc32()) == false)
            {
                return false;
            }
            if (DraveDorApi.SetSysProfile(BL3Master, Fmd.GetJump()) == false)
            {
                return false;
            }
            return true;
        }
    }
}
