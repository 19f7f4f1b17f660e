/*
 * Wraps one USB reader for a session. Open ties a protocol master to the device's opened posh and
 * caches the system and application profile files. Every later profile, flash, beep and LED call
 * goes through that master to DraveDorApi. The hardware id is kept as a 14-byte value in the
 * application profile and, in bootloader mode, also written as a system profile; the group id is
 * bytes 6 to 9 of it. A firmware upgrade runs PreUpgrade, then BurnFlash or DecryptFlash per
 * block, then PostUpgrade, which writes checksum and jump profiles taken from the firmware file.
 */
using System;
using System.Collections.Generic;
using Mx5Cpp;
using DraveDor;
using DraveDor.Mx5Protocol;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Security;
using Mx5Manager.Mx5FMD;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager;

namespace Mx5Manager.Mx5DeviceManagment
{
    public class Mx5DeviceManager
    {
        /// <summary>
        /// The USB device given to the constructor and never replaced; RetrieveHwId and UpdateHwId
        /// store the current hardware id on it, and Open stores the serial number on it.
        /// </summary>
        private Mx5UsbDevice Device;
        /// <summary>
        /// Connection returned by DraveDorApi.OpenPosh; null until Open succeeds and null again
        /// after Close. GetSN and DecryptFlash read from it directly.
        /// </summary>
        private Mx5UsbPosh Posh;
        /// <summary>
        /// Master tied to Posh and passed to every DraveDorApi device call, so those calls need a
        /// successful Open first.
        /// </summary>
        private Mx5Bl3Master Master;
        /// <summary>
        /// Cached parse of both profile files as read at Open or Reload; UpdateSysFile and
        /// UpdateAppFile change only this cache.
        /// </summary>
        private Mx5ProfileManagers ProfileManagers;
        public Mx5DeviceManager(Mx5UsbDevice Device)
        {
            this.Device = Device;
            this.Posh = null;
            this.Master = null;
            this.ProfileManagers = null;
        }
        public Mx5UsbDevice DEVICE { get { return this.Device; } }
        /// <summary>
        /// If OpenPosh returns null, it returns false and leaves every field null. On success it
        /// ties the master and snapshots both profile files, so SYSFILE and APPFILE reflect the
        /// device as it was at this moment.
        /// </summary>
        public bool Open()
        {
            if ((this.Posh = DraveDorApi.OpenPosh(this.Device)) != null)
            {
                // The serial number is copied onto the shared device object, so it is visible
                // through DEVICE and the manager list's device entries.
                this.Device.SN = this.Posh.SerialNumber;
                this.Master = DraveDorApi.TieMaster(this.Posh);
                byte[] SysProfileFile = DraveDorApi.GetSysProfileFile(this.Master);
                byte[] AppProfileFile = DraveDorApi.GetAppProfileFile(this.Master);
                this.ProfileManagers = new Mx5ProfileManagers(SysProfileFile, AppProfileFile);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Re-reads both files from the device and replaces the cache, discarding any unsaved
        /// UpdateSysFile or UpdateAppFile edits; needs the master from Open.
        /// </summary>
        public void Reload()
        {
            byte[] SysProfileFile = DraveDorApi.GetSysProfileFile(this.Master);
            byte[] AppProfileFile = DraveDorApi.GetAppProfileFile(this.Master);
            this.ProfileManagers = new Mx5ProfileManagers(SysProfileFile, AppProfileFile);
        }
        /// <summary>
        /// Undoes Open in reverse order: the master tied to the posh is untied before the posh is
        /// closed, then the cache is dropped.
        /// </summary>
        public void Close()
        {
            DraveDorApi.UntieMaster(this.Master);
            this.Master = null;
            DraveDorApi.ClosePosh(this.Posh);
            this.Posh = null;
            this.ProfileManagers = null;
        }
        public String GetSN()
        {
            if(this.Posh != null) return this.Posh.SerialNumber;
            return null;
        }
        public String GetVidPid()
        {
            // Each id is formatted as four upper-case hex digits, so Vid 0x1A2B with Pid 0x0C
            // gives "1A2B000C"; ISBOOTLOAD passes this string to DraveDorApi.IsBootload.
            if (this.Device != null) return this.Device.Vid.ToString("X4") + this.Device.Pid.ToString("X4");
            return null;
        }
        public String GetComPortName(byte if_no)
        {
            return this.Device.GetComPortName(if_no);
        }
        public bool ISBOOTLOAD { get { return DraveDorApi.IsBootload(this.GetVidPid()); } }
        public void Jmp2Bl3()
        {
            DraveDorApi.Jmp2Bl3(this.Master);
        }
        public void Jmp2App()
        {
            DraveDorApi.Jmp2App(this.Master);
        }
        /// <summary>
        /// Returns the cached system file, not a fresh read; call Reload first to see changes made
        /// on the device.
        /// </summary>
        public byte[] RetrieveSysFile()
        {
            return this.ProfileManagers.SYSFILE;
        }
        /// <summary>
        /// Re-parses the given bytes into the cache only; nothing is written to the device here.
        /// </summary>
        public void UpdateSysFile(byte[] file)
        {
            this.ProfileManagers.SYSFILE = file;
        }
        public byte[] RetrieveAppFile()
        {
            return this.ProfileManagers.APPFILE;
        }
        public void UpdateAppFile(byte[] file)
        {
            this.ProfileManagers.APPFILE = file;
        }
        public byte[] AdmGetHwId()
        {
            return DraveDorApi.AdmGetHwId(this.Master);
        }
        /// <summary>
        /// Removes application profiles before system profiles and ignores the boolean results of
        /// both calls.
        /// </summary>
        public void ClearAll()
        {
            DraveDorApi.RemoveAllAppProfiles(this.Master);
            DraveDorApi.RemoveAllSysProfiles(this.Master);
        }
        public Mx5BL3Profile GetSysProfile(UInt16 Id)
        {
            return DraveDorApi.GetSysProfile(this.Master, Id);
        }
        public Mx5BL3Profile GetAppProfile(UInt16 Id)
        {
            return DraveDorApi.GetAppProfile(this.Master, Id);
        }
        public bool SetSysProfile(Mx5BL3Profile Profile)
        {
            return DraveDorApi.SetSysProfile(this.Master, Profile);
        }
        public bool ClearSysProfiles()
        {
            return DraveDorApi.RemoveAllSysProfiles(this.Master);
        }
        public bool SetAppProfile(Mx5BL3Profile Profile)
        {
            return DraveDorApi.SetAppProfile(this.Master, Profile);
        }
        public bool ClearAppProfiles()
        {
            return DraveDorApi.RemoveAllAppProfiles(this.Master);
        }
        /// <summary>
        /// Looks in three places and stops at the first hit: the application profile; then, only
        /// when the VID/PID marks a bootloader, the system profile; and finally the raw admin read.
        /// The admin read result is wrapped in a new system-id profile whose TLV length is the
        /// returned byte count. Any value found is also stored in Device.HwId; null means no source
        /// produced one.
        /// </summary>
        public Mx5BL3Profile RetrieveHwId()
        {
            Mx5BL3Profile HwIdProfile = null;
            HwIdProfile = this.GetAppProfile((UInt16)Mx5BL3ProfileAppId.APP_HW_ID);
            if (HwIdProfile == null && this.ISBOOTLOAD)
            {
                HwIdProfile = this.GetSysProfile((UInt16)Mx5BL3ProfileSysId.BL3_HW_ID);
                if (HwIdProfile == null)
                {
                    byte[] HwId = this.AdmGetHwId();
                    if (HwId != null)
                    {
                        HwIdProfile = new Mx5BL3Profile(new Mx5BL3ProfileID((UInt16)Mx5BL3ProfileSysId.BL3_HW_ID), new Mx5TLV((byte)Mx5BL3ProfileTagId.BL3_HW_ID, (byte)HwId.Length, HwId));
                    }
                }
            }
            if(HwIdProfile != null) Device.HwId = HwIdProfile.VAL.V; 
            return HwIdProfile;
        }
        /// <summary>
        /// Writes the application profile first. Only if that succeeds is Device.HwId updated and,
        /// in bootloader mode, the same profile also written as a system profile. A failed system
        /// write returns false even though the application profile and Device.HwId already hold the
        /// new value.
        /// </summary>
        public bool UpdateHwId(Mx5BL3Profile HwId)
        {
            if (this.SetAppProfile(HwId))
            {
                this.Device.HwId = HwId.VAL.V;
                if (this.ISBOOTLOAD && !this.SetSysProfile(HwId)) return false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Normalises the id to exactly 14 bytes. Shorter input is zero-padded, longer input is cut
        /// to its first 14 bytes, and input under 2 bytes returns false without writing. A null
        /// array throws on the Length check.
        /// </summary>
        public bool SaveHwId(byte[] HwId)
        {
            if (HwId.Length >= 2 )
            {
                byte[] HwIdBuff = new byte[14];
                if (HwId.Length < 14)
                {
                    Array.Copy(HwId, HwIdBuff, HwId.Length);
                    for (int i = HwId.Length; i < 14; i++) HwIdBuff[i] = 0;
                    // With exactly two bytes, positions 2 to 5 get the fixed ASCII characters
                    // '1','8','0','0'. So {0x41,0x42} becomes 41 42 31 38 30 30 followed by eight
                    // zero bytes, and the group id bytes 6 to 9 stay zero.
                    if (HwId.Length == 2)
                    {
                        HwIdBuff[2] = (byte)'1';
                        HwIdBuff[3] = (byte)'8';
                        HwIdBuff[4] = (byte)'0';
                        HwIdBuff[5] = (byte)'0';
                    }
                }
                else Array.Copy(HwId, HwIdBuff, 14);
                // The profile is built under the application id and handed to UpdateHwId, which
                // also writes it as a system profile in bootloader mode.
                Mx5BL3Profile HwIdProfile = new Mx5BL3Profile(new Mx5BL3ProfileID((UInt16)Mx5BL3ProfileAppId.APP_HW_ID), new Mx5TLV((byte)Mx5BL3ProfileTagId.BL3_HW_ID, (byte)HwIdBuff.Length, HwIdBuff));
                return this.UpdateHwId(HwIdProfile);
            }
            return false;
        }
        /// <summary>
        /// The group id is the four bytes at offsets 6 to 9 of the hardware id value; for a 14-byte
        /// id the result is V[6..9]. A missing value or one shorter than 10 bytes gives null.
        /// Calling this also refreshes Device.HwId through RetrieveHwId.
        /// </summary>
        public byte[] RetrieveGroupId()
        {
            byte[] GroupId = null;
            Mx5BL3Profile HwId = this.RetrieveHwId();
            if (HwId != null && HwId.VAL.L >= 10) {
                GroupId = new byte[4];
                Array.Copy(HwId.VAL.V, 6, GroupId, 0, 4);
            }
            return GroupId;
        }
        /// <summary>
        /// Works on a fresh copy of the current value and overwrites offsets 6 to 9 with the first
        /// four bytes of GroupId. It passes the profile to Mx5BL3Profile.Update by ref and saves
        /// the result through UpdateHwId. A GroupId shorter than four bytes makes Array.Copy throw.
        /// A missing hardware id, or one shorter than 10 bytes, returns false without writing.
        /// </summary>
        public bool UpdateGroupId(byte[] GroupId) {
            Mx5BL3Profile HwId = this.RetrieveHwId();
            if (HwId != null && HwId.VAL.L >= 10) {
                byte[] V = new byte[HwId.VAL.L];
                Array.Copy(HwId.VAL.V, V, HwId.VAL.L);
                Array.Copy(GroupId, 0, V, 6, 4);
                Mx5BL3Profile.Update(ref HwId, V);
                return UpdateHwId(HwId);
            }
            return false;
        }
        public bool LedOn()
        {
            return true;
        }
        public bool LedOff()
        {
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
        /// <summary>
        /// Sends one beep with fixed arguments and returns true without checking any result from
        /// DraveDorApi.Beep.
        /// </summary>
        public bool Beep()
        {
            DraveDorApi.Beep(this.Master, 500, 500, 1, 0);
            return true;
        }
        public void FlashLED(Boolean oo)
        {
            DraveDorApi.FlashLED(this.Master, oo);
        }
        public void FlashLED(Boolean oo, Boolean oo2)
        {
            DraveDorApi.FlashLED(this.Master, oo, oo2);
        }
        /// <summary>
        /// Maps each raw profile to the setting class for its id and skips profiles whose id is not
        /// listed. It returns null, not an empty list, when Profiles is null or nothing matched.
        /// System and application ids share one switch, so their numeric values must not collide,
        /// since C# rejects duplicate case labels.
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
                        case (UInt16)Mx5BL3ProfileAppId.APP_HW_ID: Setting = new Mx5SettingHwId(Profile); break;
                        case (UInt16)Mx5BL3ProfileSysId.BL3_JUMP: Setting = new Mx5SettingJump(Profile); break;
                        case (UInt16)Mx5BL3ProfileSysId.BL3_VID_PID_LIST: Setting = new Mx5SettingVidPid(Profile); break;
                        case (UInt16)Mx5BL3ProfileSysId.BL3_CRC32_VALIDATION_TYPE: Setting = new Mx5SettingCrc32Validation(Profile); break;
                        case (UInt16)Mx5BL3ProfileSysId.BL3_ID: Setting = new Mx5SettingBl3Id(Profile); break;
                        case (UInt16)Mx5BL3ProfileSysId.BL3_CODE_CERTIFICATE: Setting = new Mx5SettingCodeCertificate(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_ID: Setting = new Mx5SettingAppId(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_NAME: Setting = new Mx5SettingAppName(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_FUNCTION: Setting = new Mx5SettingFn(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_INTERFACE: Setting = new Mx5SettingIf(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_COUNTRY: Setting = new Mx5SettingCn(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_VID_PID_LIST1: Setting = new Mx5SettingVidPidList1(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_VID_PID_LIST2: Setting = new Mx5SettingVidPidList2(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_MSR_READ: Setting = new Mx5SettingMsrRead(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_MSR_DUMP: Setting = new Mx5SettingMsrDump(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_MSR_SS: Setting = new Mx5SettingMsrSs(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_MSR_ES: Setting = new Mx5SettingMsrEs(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_MSR_CR: Setting = new Mx5SettingMsrCr(Profile); break;
                        case (UInt16)Mx5BL3ProfileSysId.BL3_BARCODE_DAYLIGHT: Setting = new Mx5SettingBarcodeDaylight(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_BARCODE_CONFIG1: Setting = new Mx5SettingBarcodeConfig1(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_BARCODE_CONFIG2: Setting = new Mx5SettingBarcodeConfig2(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_BARCODE_CONFIG1_EX: Setting = new Mx5SettingBarcodeConfig1Ex(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_BARCODE_CONFIG2_EX: Setting = new Mx5SettingBarcodeConfig2Ex(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_BARCODE_FORMAT: Setting = new Mx5SettingBarcodeFormat(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_BARCODE_SS: Setting = new Mx5SettingBarcodeSs(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_BARCODE_ES: Setting = new Mx5SettingBarcodeEs(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_BARCODE_CR: Setting = new Mx5SettingBarcodeCr(Profile); break;
                        case 21760: Setting = new Mx5SettingScConf(Profile); break;
                        case (UInt16)Mx5BL3ProfileSysId.BL3_RFID_CALI: Setting = new Mx5SettingRfidCali(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_RFID_DATA_FORMAT: Setting = new Mx5SettingRfidDataFormat(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_EM_DATA_FORMAT: Setting = new Mx5SettingEmDataFormat(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_RFID_DUMP: Setting = new Mx5SettingRfidDump(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_EM_DUMP: Setting = new Mx5SettingEmDump(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_RFID_OPS: Setting = new Mx5SettingRfidOps(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_EM_OPS: Setting = new Mx5SettingEmOps(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_RFID_READ: Setting = new Mx5SettingRfidRead(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_PERIPHERAL: Setting = new Mx5SettingPeriphrals(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_UI: Setting = new Mx5SettingCharCase(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_FLASHER_COUNTERS: Setting = new Mx5SettingFlasherCounters(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_FLASHER_FW_INFO: Setting = new Mx5SettingFlasherFwInfo(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_FLASHER_CHALLENGE: Setting = new Mx5SettingFlasherChallenge(Profile); break;
                        case (UInt16)Mx5BL3ProfileAppId.APP_QUICKSET: Setting = new Mx5SettingQuickSet(Profile); break;
                    }
                    if (Setting != null)
                    {
                        if (Settings == null) Settings = new List<Mx5Setting>();
                        Settings.Add(Setting);
                    }
                }
            }
            return Settings;
        }
        /// <summary>
        /// Asks each setting for its profile in list order. A null or empty input gives null rather
        /// than an empty list, and a null from GetProfile is added as is.
        /// </summary>
        public static List<Mx5BL3Profile> Settings2Profiles(List<Mx5Setting> Settings)
        {
            List<Mx5BL3Profile> Profiles = null;
            if (Settings != null)
            {
                foreach (Mx5Setting Setting in Settings)
                {
                    if (Profiles == null) Profiles = new List<Mx5BL3Profile>();
                    Profiles.Add(Setting.GetProfile());
                }
            }
            return Profiles;
        }
        /// <summary>
        /// Writes each profile to the system area in order and stops at the first failure, leaving
        /// earlier profiles already written. A null or empty list counts as success. The cached
        /// profile files are not re-read here.
        /// </summary>
        public bool SaveSysSettings(List<Mx5Setting> Settings)
        {
            List<Mx5BL3Profile> Profiles = Mx5DeviceManager.Settings2Profiles(Settings);
            if (Profiles != null) {
                foreach (Mx5BL3Profile Profile in Profiles) {
                    if (!this.SetSysProfile(Profile)) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same write loop for application profiles. Only after every write succeeds are the cached
        /// files reloaded, so RetrieveAppFile then reflects the device; an early failure returns
        /// false before the reload.
        /// </summary>
        public bool SaveAppSettings(List<Mx5Setting> Settings)
        {
            List<Mx5BL3Profile> Profiles = Mx5DeviceManager.Settings2Profiles(Settings);
            if (Profiles != null)
            {
                foreach (Mx5BL3Profile Profile in Profiles)
                {
                    if (!this.SetAppProfile(Profile)) return false;
                }
                this.Reload();
            }
            return true;
        }
        public void UpdateSettings() {
        }
        private static System.Collections.ArrayList
        BuildSettingListArray(Dictionary<Mx5SettingKey, Mx5Setting> SettingsPool)
        {
            System.Collections.ArrayList al = null;
            if (SettingsPool != null)
            {
                foreach (KeyValuePair<Mx5SettingKey, Mx5Setting> Setting in SettingsPool)
                {
                    if(!SearchList(al, Setting.Value))
                    {
                        List<Mx5Setting> l = GetSettingList(SettingsPool, Setting.Key);
                        if (l != null) {
                            if (al == null) al = new System.Collections.ArrayList();
                            al.Add(l);
                        }
                    }
                }
            }
            return al;

        }
        private static bool SearchList(System.Collections.ArrayList al, UInt16 Id)
        {
            if (al == null || al.Count == 0) return true;
            foreach (List<Mx5Setting> l in al) {
                if (l[0].KEY.ID == Id) return false;
            }
            return true;
        }
        private static bool SearchList(System.Collections.ArrayList al, Mx5Setting Setting)
        {
            return SearchList(al, Setting.KEY.ID);
        }
        private static List<Mx5Setting>
        GetSettingList(Dictionary<Mx5SettingKey, Mx5Setting> SettingsPool, UInt16 Id)
        {
            List<Mx5Setting> SettingList = null;
            foreach (KeyValuePair<Mx5SettingKey, Mx5Setting> Setting in SettingsPool)
            {
                if (Setting.Key.ID == Id)
                {
                    if (SettingList == null) SettingList = new List<Mx5Setting>();
                    SettingList.Add(Setting.Value);
                }
            }
            return SettingList;
        }
        private static List<Mx5Setting>
        GetSettingList(Dictionary<Mx5SettingKey, Mx5Setting> SettingsPool, Mx5SettingKey Key)
        {
            return GetSettingList(SettingsPool, Key.ID);
        }
        /// <summary>
        /// Deletes the checksum-validation and jump system profiles, wipes all application
        /// profiles, and writes the hardware id back. Each failing step returns false and leaves
        /// the earlier steps applied.
        /// </summary>
        public bool PreUpgrade(Mx5FmdFile Fmd)
        {
            if (!DraveDorApi.DelSysProfile(this.Master, (UInt16)Mx5BL3ProfileSysId.BL3_CRC32_VALIDATION_TYPE)) return false;
            if (!DraveDorApi.DelSysProfile(this.Master, (UInt16)Mx5BL3ProfileSysId.BL3_JUMP)) return false;
            // The hardware id is read before the wipe, because afterwards the application copy is
            // gone. If no application copy existed, RetrieveHwId runs after the wipe and can only
            // find the id through the system profile or the admin read in bootloader mode.
            Mx5BL3Profile HwId = DraveDorApi.GetAppProfile(Master, (UInt16)Mx5BL3ProfileAppId.APP_HW_ID);
            if (!DraveDorApi.RemoveAllAppProfiles(this.Master)) return false;
            if(HwId == null) HwId = this.RetrieveHwId();
            return (HwId != null) && DraveDorApi.SetAppProfile(Master, HwId);
        }
        /// <summary>
        /// Writes Data at Addr, asks the device for the CRC32 of the same range, and compares it
        /// with Mx5CRC32.CRC32 of Data. The &amp;&amp; chain stops at the first failure, so a
        /// failed burn never triggers the readback.
        /// </summary>
        public bool BurnFlash(UInt32 Addr, byte[] Data)
        {
            UInt32 CRC32;
            return DraveDorApi.BurnFlash(this.Master, Addr, Data) && DraveDorApi.GetFlashCrc32(this.Master, Addr, Data.Length, out CRC32) && Mx5CRC32.CRC32(Data) == CRC32;
        }
        public bool GetFlashCrc32(UInt32 Addr, Int32 Size, out UInt32 Crc32)
        {
            return DraveDorApi.GetFlashCrc32(this.Master, Addr, Size, out Crc32);
        }
        /// <summary>
        /// Starts decryption on the device without checking that call's result, then blocks on
        /// Posh.Recv with 300000. Success means only that some reply arrived; its content is not
        /// inspected.
        /// </summary>
        public bool DecryptFlash(UInt32 Addr, UInt32 Offset, Int32 Size, Mx5TDesCertificate Cert)
        {
            DraveDorApi.DecryptFlash(this.Master, Addr, Offset, Size, Cert);
            byte[] Buff = this.Posh.Recv(300000);
            return Buff != null;
        }
        /// <summary>
        /// Copies the application hardware id into the system profiles, then writes the profiles
        /// returned by Fmd.GetCrc32 and Fmd.GetJump. It stops at the first failure, so a device
        /// with no application hardware id gets neither of the firmware profiles.
        /// </summary>
        public bool PostUpgrade(Mx5FmdFile Fmd)
        {
            Mx5BL3Profile HwIdProfile = DraveDorApi.GetAppProfile(this.Master, (UInt16)Mx5BL3ProfileAppId.APP_HW_ID);
            if (HwIdProfile == null) return false;
            if (!DraveDorApi.SetSysProfile(Master, HwIdProfile)) return false;
            if (!DraveDorApi.SetSysProfile(this.Master, Fmd.GetCrc32())) return false;
            if (!DraveDorApi.SetSysProfile(this.Master, Fmd.GetJump())) return false;
            return true;
        }
  }
}
