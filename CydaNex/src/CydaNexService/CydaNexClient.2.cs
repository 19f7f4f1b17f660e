/*
 * Represents one connected device to the rest of the program: it holds the device record and, once
 * Bind is called, a server object that device operations are forwarded to. Settings are kept as
 * two cached lists, one for system and one for application settings. The Retrieve methods read a
 * file from the device, parse it with Mx5SettingFactory and store the result, while the change
 * checks and Save methods compare the cache against a fresh read before writing. Bind must come
 * before any member that touches the server, since CliServer is unset until then. CydaNexClients
 * is a plain list of these clients.
 */
using System;
using System.Collections.Generic;

using Mx5Manager.Mx5Settings;
using DraveDor.Mx5Profile;
using Mx5Manager.Mx5FMD;

namespace CydaNex.CydaNexService
{
    public class CydaNexClient
    {
        /// <summary>
        /// Device record given at construction; ID always comes from it, while SN and VIDPID are
        /// overwritten from the server in Bind.
        /// </summary>
        private CydaNexDevice CliDevice;
        private CydaNexServer CliServer;
        /// <summary>
        /// Cached settings lists. They stay null until a Retrieve, ReplaceSettings or property
        /// setter fills them, and they are replaced as a whole rather than edited.
        /// </summary>
        private List<Mx5Setting> SysSettings;
        private List<Mx5Setting> AppSettings;

        public CydaNexClient(CydaNexDevice CliDevice)
        {
            this.CliDevice = CliDevice;
        }

        public String ID
        {
            get { return CliDevice.ID; }
        }

        public String SN
        {
            get { return CliDevice.SN; }
        }

        public String VIDPID
        {
            get { return CliDevice.VIDPID; }
        }

        public bool ISBOOTLOAD
        {
            get { return CliServer.ISBOOTLOAD; }
        }

        public Int32 DEVICE_TYPE
        {
            get { return CliServer.DEVICE_TYPE; }
        }

        /// <summary>
        /// Attaches the server and copies its SN and VIDPID into the device record, so the SN and
        /// VIDPID properties report the server's values from then on.
        /// </summary>
        public void Bind(CydaNexServer CliServer)
        {
            this.CliServer = CliServer;
            this.CliDevice.SN = CliServer.SN;
            this.CliDevice.VIDPID = CliServer.VIDPID;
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

        public Mx5SRLProfile SRLPROFILE
        {
            get { return CliServer.SRLPROFILE; }
        }

        public byte[] RetrieveHwId()
        {
            return CliServer.RetrieveHwId();
        }

        public bool SaveHwId(byte[] HwId)
        {
            return CliServer.SaveHwId(HwId);
        }

        public byte[] RetrieveSysFile()
        {
            return CliServer.UpSys();
        }

        public void SaveSysFile(byte[] file)
        {
            CliServer.DownSys(file);
        }

        public byte[] RetrieveAppFile()
        {
            return CliServer.UpApp();
        }

        public void SaveAppFile(byte[] file)
        {
            CliServer.DownApp(file);
        }

        /// <summary>
        /// Reads the system file from the device on every call and replaces the cache with the
        /// parsed list.
        /// </summary>
        public List<Mx5Setting> RetrieveSysSettings()
        {
            this.SysSettings = Mx5SettingFactory.File2Settings(RetrieveSysFile());
            return this.SysSettings;
        }

        /// <summary>
        /// Writes the whole cached system list, but only when SysSettingsChanged reports a
        /// difference; with no difference it returns true without touching the device.
        /// </summary>
        public bool SaveSysSettings()
        {
            if (!SysSettingsChanged())
                return true;

            return CliServer.SaveSysSettings(this.SysSettings);
        }

        public List<Mx5Setting> RetrieveAppSettings()
        {
            this.AppSettings = Mx5SettingFactory.File2Settings(RetrieveAppFile());
            return this.AppSettings;
        }

        /// <summary>
        /// Unlike the system path, this sends only the list handed back by AppSettingsChanged; a
        /// null list counts as nothing to save and returns true.
        /// </summary>
        public bool SaveAppSettings()
        {
            List<Mx5Setting> Changed;
            if (!AppSettingsChanged(out Changed))
                return true;

            if (Changed == null)
                return true;

            return CliServer.SaveAppSettings(Changed);
        }

        /// <summary>
        /// Replaces both caches without writing anything; a following Save compares these lists
        /// against what the device holds.
        /// </summary>
        public void ReplaceSettings(List<Mx5Setting> sys, List<Mx5Setting> app)
        {
            this.SysSettings = sys;
            this.AppSettings = app;
        }

        public bool SettingsChanged()
        {
            // Short-circuits: when the system check reports a change, the application file is not
            // read.
            return SysSettingsChanged() || AppSettingsChanged();
        }

        private bool SysSettingsChanged()
        {
            List<Mx5Setting> Changed = null;
            List<Mx5Setting> Unchanged = null;
            List<Mx5Setting> Unknown = null;
            // Each call uploads and parses the system file again, so the comparison is always
            // against the device's current contents.
            Mx5SettingFactory.CompareSettings(Mx5SettingFactory.File2Settings(RetrieveSysFile()), this.SysSettings, out Changed, out Unchanged, out Unknown);

            // Any non-null list from CompareSettings counts as a change, so this returns false
            // only when all three outputs come back null.
            if (Changed != null || Unchanged != null || Unknown != null)
            {
                if (Changed != null)
                    return true;

                if (Unchanged != null)
                    return true;

                if (Unknown != null)
                    return true;
            }

            return false;
        }

        private bool AppSettingsChanged()
        {
            List<Mx5Setting> Changed = null;
            List<Mx5Setting> Unchanged = null;
            List<Mx5Setting> Unknown = null;
            Mx5SettingFactory.CompareSettings(Mx5SettingFactory.File2Settings(RetrieveAppFile()), this.AppSettings, out Changed, out Unchanged, out Unknown);

            if (Changed != null || Unchanged != null || Unknown != null)
            {
                if (Changed != null)
                    return true;

                if (Unchanged != null)
                    return true;

                if (Unknown != null)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Makes the same check as the overload above, but also hands the list it gets back to
        /// SaveAppSettings.
        /// </summary>
        private bool AppSettingsChanged(out List<Mx5Setting> Changed)
        {
            List<Mx5Setting> Unchanged = null;
            List<Mx5Setting> Unknown = null;
            Changed = null;
            Mx5SettingFactory.CompareSettings(Mx5SettingFactory.File2Settings(RetrieveAppFile()), this.AppSettings, out Unchanged, out Changed, out Unknown);

            if (Changed != null || Unchanged != null || Unknown != null)
            {
                if (Changed != null)
                    return true;

                if (Unchanged != null)
                    return true;

                if (Unknown != null)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Reads and parses the device file without touching the cache.
        /// </summary>
        public List<Mx5Setting> GetSysSettings()
        {
            return Mx5SettingFactory.File2Settings(RetrieveSysFile());
        }

        public List<Mx5Setting> GetAppSettings()
        {
            return Mx5SettingFactory.File2Settings(RetrieveAppFile());
        }

        public void RebootApp()
        {
            CliServer.Jmp2App();
        }


        /// <summary>
        /// Keeps only the Mx5SettingHwId entry found in the cached application list, clears the
        /// device's application settings, then writes that one setting back. If the cache holds no
        /// such entry, AppSettings becomes null, and that null is what is passed to
        /// SaveAppSettings.
        /// </summary>
        public void LoadFactoryDefault()
        {
            Mx5SettingHwId mx5SettingHwId = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(this.AppSettings,
                                                                                        new Mx5SettingKey
                                                                                            (Mx5SettingHwId.SETTING_ID,
                                                                                             Mx5SettingHwId.SETTING_NO));
            AppSettings = null;
            if (mx5SettingHwId != null)
            {
                AppSettings = new List<Mx5Setting>();
                AppSettings.Add(mx5SettingHwId);
            }

            CliServer.ClearAppSettings();
            CliServer.SaveAppSettings(AppSettings);
        }

        /// <summary>
        /// Works like LoadFactoryDefault but keeps both the Mx5SettingHwId and Mx5SettingVidPid
        /// entries, in that order. The list is created only when at least one of them is found, so
        /// it is null when neither is.
        /// </summary>
        public void LoadApp()
        {
            Mx5SettingHwId mx5SettingHwId =
                (Mx5SettingHwId)
                Mx5SettingFactory.GetSetting(this.AppSettings,
                                             new Mx5SettingKey(Mx5SettingHwId.SETTING_ID,
                                                               Mx5SettingHwId.SETTING_NO));
            Mx5SettingVidPid mx5SettingVidPid =
                (Mx5SettingVidPid)
                Mx5SettingFactory.GetSetting(this.AppSettings,
                                             new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID,
                                                               Mx5SettingVidPid.SETTING_NO));

            AppSettings = null;
            if (mx5SettingHwId != null)
            {
                AppSettings = new List<Mx5Setting>();
                AppSettings.Add(mx5SettingHwId);
            }
            if (mx5SettingVidPid != null)
            {
                if (AppSettings == null)
                {
                    AppSettings = new List<Mx5Setting>();
                }
                AppSettings.Add(mx5SettingVidPid);
            }

            CliServer.ClearAppSettings();
            CliServer.SaveAppSettings(AppSettings);
        }

        /// <summary>
        /// Passing true always forwards straight to the server. For false, the peripherals setting
        /// in the cached application list decides: if it is absent or LED_ENABLED is true, the call
        /// is FlashLED(false), otherwise FlashLED(false, false).
        /// </summary>
        public void FlashLED(bool oo)
        {
            if (oo)
            {
                CliServer.FlashLED(oo);
            }
            else
            {
                Mx5SettingPeriphrals settings =
                    (Mx5SettingPeriphrals)
                    Mx5SettingFactory.GetSetting(this.AppSettings,
                                                 new Mx5SettingKey(Mx5SettingPeriphrals.SETTING_ID,
                                                                   Mx5SettingPeriphrals.SETTING_NO));
                if (settings == null)
                    CliServer.FlashLED(oo);
                else
                {
                    if (settings.LED_ENABLED)
                        CliServer.FlashLED(oo);
                    else
                        CliServer.FlashLED(oo, false);
                }     
            }
     
        }


        //Firmware Upgrade
        public bool PreUpgrade(Mx5FmdFile Fmd)
        {
            // The upgrade members below each pass the Mx5FmdFile, and any offset, size or timeout,
            // unchanged to the server and return its result; this class keeps no upgrade state of
            // its own.
            return CliServer.PreUpgrade(Fmd);  
        }

        public bool Upgrade(Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade(Fmd);  
        }

        public bool Upgrade_Downloading(Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade_Downloading(Fmd);
        }
        public bool Upgrade_Downloading(Mx5FmdFile Fmd, uint Offset, int Size)
        {
            return CliServer.Upgrade_Downloading(Fmd, Offset, Size);
        }

        public bool Upgrade_Verifying1(Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade_Verifying1(Fmd);
        }
        public bool Upgrade_Verifying2(Mx5FmdFile Fmd, int timeoutMs)
        {
            return CliServer.Upgrade_Verifying2(Fmd, timeoutMs);
        }
        public bool Upgrade_Verifying3(Mx5FmdFile Fmd)
        {
            return CliServer.Upgrade_Verifying3(Fmd);
        }

        public bool PostUpgrade(Mx5FmdFile Fmd)
        {
            return CliServer.PostUpgrade(Fmd);  
        }

        public String GetComPortName(byte if_no)
        {
            return CliServer.GetComPortName(if_no);
        }

        public void LedOff()
        {

            CliServer.LedOff();  
        }

        public void LedOn()
        {
             
            CliServer.LedOn();  
        }

        public void Beep()
        {

            CliServer.Beep();  
        }

        public void ClearAll()
        {

            CliServer.ClearAll();
        }

        public void ResetBOSInfo()
        {

            // ResetBOSInfo maps to the server's AdmEraseAll, not to ClearAll.
            CliServer.AdmEraseAll();  
        }
    }

    /// <summary>
    /// Holds clients in insertion order. Add accepts duplicates, and Remove drops the first
    /// matching entry and does nothing if none matches.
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
            // Returns the live list, so changes made through it affect this collection directly.
            get { return this.CliClients; }
        }
    }
}
