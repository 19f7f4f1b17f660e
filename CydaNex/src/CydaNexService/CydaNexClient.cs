/*
 * Wraps one device record and, after Bind, one server, and offers direct calls for settings, the
 * hardware ID, system and app files, LED and beep control, and firmware upgrade steps. Bind must
 * come first: until then the server field is null and every server-backed member throws. Settings
 * are cached in SysSettings and AppSettings. Retrieve* reads a file from the device and parses it
 * into the cache, the *Changed checks read the device again and compare it with the cache, and
 * Save* writes back only when they differ. CydaNexClients is a plain list of clients.
 */
using System;
using System.Collections.Generic;


using DraveDor;
using DraveDor.Mx5Profile;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5DeviceManagment;
using DraveDor.Mx5Transport;

namespace CydaNex.CydaNexService
{
    public class CydaNexClient
    {
        private CydaNexDevice CliDevice;
        private CydaNexServer CliServer;

        private List<Mx5Setting> SysSettings;
        private List<Mx5Setting> AppSettings;

        public CydaNexClient(CydaNexDevice CliDevice)
        {
            this.CliDevice = CliDevice;
        }

        public string ID
        {
            get { return CliDevice.ID; }
        }

        public string SN
        {
            get { return CliDevice.SN; }
        }

        public string VIDPID
        {
            get { return CliDevice.VIDPID; }
        }

        /// <summary>
        /// Asks the live device manager through the server. This differs from the device record's
        /// ISBOOTLOAD, which is worked out from the stored VIDPID.
        /// </summary>
        public bool ISBOOTLOAD
        {
            get { return CliServer.ISBOOTLOAD; }
        }

        /// <summary>
        /// Copies the server's serial number and VID/PID into the device record, so the record's SN
        /// and VIDPID are filled only from this point on.
        /// </summary>
        public void Bind(CydaNexServer CliServer)
        {
            this.CliServer = CliServer;
            CliDevice.SN = CliServer.SN;
            CliDevice.VIDPID = CliServer.VIDPID;
        }

        public CydaNexDevice DEVICE
        {
            get { return CliDevice; }
        }

        public CydaNexServer SERVER
        {
            get { return CliServer; }
        }

        public List<Mx5Setting> SYSSETTINGS
        {
            get { return SysSettings; }
            set { SysSettings = value; }
        }

        public List<Mx5Setting> APPSETTINGS
        {
            get { return AppSettings; }
            set { AppSettings = value; }
        }

        public Byte[] RetrieveHwId()
        {
            return CliServer.RetrieveHwId();
        }

        public Boolean SaveHwId(Byte[] HwId)
        {
            return CliServer.SaveHwId(HwId);
        }

        public Byte[] RetrieveSysFile()
        {
            return CliServer.UpSys();
        }

        public void SaveSysFile(Byte[] file)
        {
            CliServer.DownSys(file);
        }

        public Byte[] RetrieveAppFile()
        {
            return CliServer.UpApp();
        }

        public void SaveAppFile(Byte[] file)
        {
            CliServer.DownApp(file);
        }

        /// <summary>
        /// Each call reads the system file from the device and replaces the cache, discarding any
        /// local edits.
        /// </summary>
        public List<Mx5Setting> RetrieveSysSettings()
        {
            SysSettings = Mx5Manager.Mx5Settings.Mx5SettingFactory.File2Settings(RetrieveSysFile());
            return SysSettings;
        }

        /// <summary>
        /// Each call reads the system file once to compare. When nothing differs, it returns true
        /// without writing; otherwise it sends the whole cached list. A null cache also returns
        /// true without writing, because the server skips null lists.
        /// </summary>
        public Boolean SaveSysSettings()
        {
            if (SysSettingsChanged())
            {
                return CliServer.SaveSysSettings(SysSettings);
            }
            return true;
        }

        public List<Mx5Setting> RetrieveAppSettings()
        {
            AppSettings = Mx5Manager.Mx5Settings.Mx5SettingFactory.File2Settings(RetrieveAppFile());
            return AppSettings;
        }

        /// <summary>
        /// Unlike the system path, only the Changed list is sent. If the compare reports only old
        /// or removed entries while Changed is null, nothing is written and the result is true.
        /// </summary>
        public Boolean SaveAppSettings()
        {
            List<Mx5Setting> Changed;
            if (AppSettingsChanged(out Changed))
            {
                if (Changed != null)
                    return CliServer.SaveAppSettings(Changed);
                else
                    return true;
            }
            return true;
        }

        public Boolean SettingsChanged()
        {
            // Short-circuits: the app file is read only when the system settings show no change,
            // so the call reads the device once or twice.
            return SysSettingsChanged() || AppSettingsChanged();
        }

        /// <summary>
        /// CompareSettings sets three out lists, and any non-null list counts as a change. For
        /// example, when only Changed is non-null, the result is true; when all three are null, it
        /// is false.
        /// </summary>
        private Boolean SysSettingsChanged()
        {
            List<Mx5Setting> NewSettings;
            List<Mx5Setting> OldSettings;
            List<Mx5Setting> Changed;
            List<Mx5Setting> Removed;

            NewSettings = Mx5Manager.Mx5Settings.Mx5SettingFactory.File2Settings(RetrieveSysFile());
            Mx5Manager.Mx5Settings.Mx5SettingFactory.CompareSettings(NewSettings, SysSettings, out OldSettings, out Changed, out Removed);
            if ((OldSettings == null) && (Changed == null) && (Removed == null))
            {
                return false;
            }
            return true;
        }

        private Boolean AppSettingsChanged()
        {
            List<Mx5Setting> NewSettings;
            List<Mx5Setting> OldSettings;
            List<Mx5Setting> Changed;
            List<Mx5Setting> Removed;

            NewSettings = Mx5Manager.Mx5Settings.Mx5SettingFactory.File2Settings(RetrieveAppFile());
            Mx5Manager.Mx5Settings.Mx5SettingFactory.CompareSettings(NewSettings, AppSettings, out OldSettings, out Changed, out Removed);
            if ((OldSettings == null) && (Changed == null) && (Removed == null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The same comparison, but it also hands the Changed list to SaveAppSettings; Changed is
        /// set to null first so it has a value even before the compare runs.
        /// </summary>
        private Boolean AppSettingsChanged(out List<Mx5Setting> Changed)
        {
            List<Mx5Setting> NewSettings;
            List<Mx5Setting> OldSettings;
            List<Mx5Setting> Removed;

            Changed = null;
            NewSettings = Mx5Manager.Mx5Settings.Mx5SettingFactory.File2Settings(RetrieveAppFile());
            Mx5Manager.Mx5Settings.Mx5SettingFactory.CompareSettings(NewSettings, AppSettings, out OldSettings, out Changed, out Removed);
            if ((OldSettings == null) && (Changed == null) && (Removed == null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a fresh parse of the device's system file and leaves the cache untouched.
        /// </summary>
        public List<Mx5Setting> GetSysSettings()
        {
            return Mx5Manager.Mx5Settings.Mx5SettingFactory.File2Settings(RetrieveSysFile());
        }

        public List<Mx5Setting> GetAppSettings()
        {
            return Mx5Manager.Mx5Settings.Mx5SettingFactory.File2Settings(RetrieveAppFile());
        }

        public void RebootApp()
        {
            CliServer.Jmp2App();
        }

        /// <summary>
        /// Keeps only the hardware-ID entry from the cached app settings, clears every app profile
        /// on the device, and then writes that entry back.
        /// </summary>
        public void LoadFactoryDefault()
        {
            // The setting stored under key (0x1001, 0) is cast explicitly: a missing entry gives
            // null, but an entry of another type throws InvalidCastException.
            Mx5SettingHwId HwId = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(AppSettings,
                new Mx5SettingKey(0x1001, 0));

            // With no such entry, the cache becomes null. Nothing is written back, so the device
            // is left with its app profiles cleared.
            AppSettings = null;
            if (HwId != null)
            {
                AppSettings = new List<Mx5Setting>();
                AppSettings.Add(HwId);
            }
            CliServer.ClearAppSettings();
            CliServer.SaveAppSettings(AppSettings);
        }

        /// <summary>
        /// Like LoadFactoryDefault, but it keeps both the hardware-ID entry and the VID/PID entry
        /// under key (0x4100, 0), in that order, before clearing and writing back.
        /// </summary>
        public void LoadApp()
        {
            Mx5SettingHwId HwId = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(AppSettings,
                new Mx5SettingKey(0x1001, 0));
            Mx5SettingVidPid VidPid = (Mx5SettingVidPid)Mx5SettingFactory.GetSetting(AppSettings,
                new Mx5SettingKey(0x4100, 0));

            AppSettings = null;
            if (HwId != null)
            {
                AppSettings = new List<Mx5Setting>();
                AppSettings.Add(HwId);
            }
            if (VidPid != null)
            {
                if (AppSettings == null)
                    AppSettings = new List<Mx5Setting>();
                AppSettings.Add(VidPid);
            }

            CliServer.ClearAppSettings();
            CliServer.SaveAppSettings(AppSettings);
        }

        /// <summary>
        /// Turning the LED on always goes straight to the server. Turning it off looks up the
        /// peripherals setting under key (0x5001, 0) in the cached app settings.
        /// </summary>
        public void FlashLED(bool oo)
        {
            if (oo == true)
            {
                CliServer.FlashLED(oo);
                return;
            }

            Mx5SettingPeriphrals Setting = (Mx5SettingPeriphrals)Mx5SettingFactory.GetSetting(AppSettings,
                new Mx5SettingKey(0x5001, 0));

            // When no cached peripherals setting exists, the call falls back to the one-argument
            // form, the same as when the LED is enabled.
            if (Setting == null)
            {
                CliServer.FlashLED(oo);
            }
            else
            {
                if (Setting.LED_ENABLED)
                {
                    CliServer.FlashLED(oo);
                    return;
                }
                // The two-argument form is used only when the setting exists and LED_ENABLED is
                // false.
                CliServer.FlashLED(oo, false);
            }
        }

        public bool PreUpgrade(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return CliServer.PreUpgrade(Fmd);
        }

        public bool Upgrade(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade(Fmd);
        }

        public bool Upgrade_Downloading(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade_Downloading(Fmd);
        }

        /// <summary>
        /// Writes one slice of the image. Offset and Size pick the bytes within Fmd.DATA, and these
        /// bytes are written at Fmd.ADDRESS plus Offset.
        /// </summary>
        public Boolean Upgrade_Downloading(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd, UInt32 Offset, Int32 Size)
        {
            return CliServer.Upgrade_Downloading(Fmd, Offset, Size);
        }

        public bool Upgrade_Verifying1(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade_Verifying1(Fmd);
        }

        public bool Upgrade_Verifying2(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade_Verifying2(Fmd);
        }

        public bool Upgrade_Verifying3(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade_Verifying3(Fmd);
        }

        public bool PostUpgrade(Mx5Manager.Mx5FMD.Mx5FmdFile Fmd)
        {
            return CliServer.PostUpgrade(Fmd);
        }

        public String GetComPortName(byte if_no)
        {
            return CliServer.GetComPortName(if_no);
        }

        public void Beep()
        {
            CliServer.Beep();
        }

        public void ClearAll()
        {
            CliServer.ClearAll();
        }
    }

    /// <summary>
    /// Holds clients in the order they were added. Add accepts duplicates, and Remove drops the
    /// first match or does nothing when there is none.
    /// </summary>
    public class CydaNexClients
    {
        private List<CydaNexClient> CliClients;

        public CydaNexClients()
        {
            CliClients = new List<CydaNexClient>();            
        }

        public void Add(CydaNexClient CliClient)
        {
            CliClients.Add(CliClient);
        }

        public void Remove(CydaNexClient CliClient)
        {
            CliClients.Remove(CliClient);
        }

        public List<CydaNexClient> CLIENTS
        {
            // Returns the live list, so changes made by the caller affect this collection.
            get { return CliClients; }
        }
    }
}
