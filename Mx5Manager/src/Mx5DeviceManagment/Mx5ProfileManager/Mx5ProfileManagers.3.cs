/*
 * Builds two lists of validated profile managers from the system and application byte buffers, and
 * keeps them in step with the buffers held by a single file manager. The constructor reads the XML
 * definitions and parses each buffer. For each binary profile it looks up the matching definition
 * and keeps only the pairs that validate. Update and remove calls match entries by profile ID,
 * change the list first and then forward the profile to the file manager. The sync calls copy the
 * working buffers into the device slots.
 */
using System;
using System.Collections.Generic;
using DraveDor;
using DraveDor.Mx5Xml;
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager
{
    public enum MX5MANAGER_UPDATE_RESULT { NONE, SAVE, REBOOT, SAVE_AND_REBOOT, CRASH }

    public class Mx5ProfileManagers
    {
        private Mx5ProfileFileManager ProfileFileManager;
        private List<Mx5ProfileManager> SysProfileManagers;
        private List<Mx5ProfileManager> AppProfileManagers;
        /// <summary>
        /// The XML definitions are read once at construction and used to find the definition for
        /// each binary profile.
        /// </summary>
        private Mx5XmlProfiles XmlProfiles;

        public Mx5ProfileManagers(byte[] SysFile, byte[] AppFile)
        {
            XmlProfiles = new Mx5XmlProfiles();
            XmlProfiles.Read();

            ProfileFileManager = new Mx5ProfileFileManager(SysFile, AppFile);
            SysProfileManagers = new List<Mx5ProfileManager>();
            AppProfileManagers = new List<Mx5ProfileManager>();

            // A null buffer leaves its list empty and is never parsed.
            if (SysFile != null)
            {
                // XmlProfiles.Get runs twice for each profile, once for the ID and once for the
                // definition.
                foreach (Mx5BL3Profile Bl3Profile in ProfileFileManager.GetManagerSysProfiles())
                {
                    Mx5ProfileManager ProfileManager = new Mx5ProfileManager(
                        Bl3Profile,
                        Mx5XmlProfileFactory.GetXmlProfile(
                            XmlProfiles.Get(Bl3Profile).ID,
                            XmlProfiles.Get(Bl3Profile).XMLDEF
                        )
                    );

                    // Profiles that fail validation are left out of the list, but their bytes stay
                    // in the buffer.
                    if (ProfileManager.Validate() == true)
                    {
                        SysProfileManagers.Add(ProfileManager);
                    }
                }
            }

            if (AppFile != null)
            {
                foreach (Mx5BL3Profile Bl3Profile in ProfileFileManager.GetManagerAppProfiles())
                {
                    Mx5ProfileManager ProfileManager = new Mx5ProfileManager(
                        Bl3Profile,
                        Mx5XmlProfileFactory.GetXmlProfile(
                            XmlProfiles.Get(Bl3Profile).ID,
                            XmlProfiles.Get(Bl3Profile).XMLDEF
                        )
                    );

                    if (ProfileManager.Validate() == true)
                    {
                        AppProfileManagers.Add(ProfileManager);
                    }
                }
            }
        }

        public byte[] SYSFILE
        {
            get { return ProfileFileManager.SYSFILE; }
            set { ProfileFileManager.SYSFILE = value; }
        }

        public byte[] APPFILE
        {
            get { return ProfileFileManager.APPFILE; }
            set { ProfileFileManager.APPFILE = value; }
        }

        /// <summary>
        /// A linear search that returns the first manager whose profile ID matches, or null when
        /// none does.
        /// </summary>
        public Mx5ProfileManager GetSysProfileManager(UInt16 Id)
        {
            foreach (Mx5ProfileManager ProfileManager in SysProfileManagers)
            {
                if (ProfileManager.PROFILE.ID == Id)
                {
                    return ProfileManager;
                }
            }
            return null;
        }

        public Mx5ProfileManager GetSysProfileManager(Mx5BL3Profile Profile)
        {
            return GetSysProfileManager(Profile.ID);
        }

        public Mx5ProfileManager GetSysProfileManager(Mx5ProfileManager ProfileManager)
        {
            return GetSysProfileManager(ProfileManager.PROFILE);
        }

        public Mx5ProfileManager GetAppProfileManager(UInt16 Id)
        {
            foreach (Mx5ProfileManager ProfileManager in AppProfileManagers)
            {
                if (ProfileManager.PROFILE.ID == Id)
                {
                    return ProfileManager;
                }
            }
            return null;
        }

        public Mx5ProfileManager GetAppProfileManager(Mx5BL3Profile Profile)
        {
            return GetAppProfileManager(Profile.ID);
        }

        public Mx5ProfileManager GetAppProfileManager(Mx5ProfileManager ProfileManager)
        {
            return GetAppProfileManager(ProfileManager.PROFILE);
        }

        /// <summary>
        /// Any entry with the same ID is replaced and the new manager goes to the end of the list.
        /// The list changes even when the file manager's write flag leaves the system bytes as they
        /// are.
        /// </summary>
        public void UpdateSysProfileManager(Mx5ProfileManager ProfileManager)
        {
            Mx5ProfileManager FindProfileManager = Search(SysProfileManagers, ProfileManager);
            if (FindProfileManager != null)
            {
                SysProfileManagers.Remove(FindProfileManager);
            }

            SysProfileManagers.Add(ProfileManager);
            ProfileFileManager.UpdateSysProfile(ProfileManager.PROFILE);
        }

        /// <summary>
        /// Acts only when an entry with the same ID is already listed. The bytes are removed by the
        /// passed manager's profile, not by the stored one.
        /// </summary>
        public void RemoveSysProfileManager(Mx5ProfileManager ProfileManager)
        {
            Mx5ProfileManager FindProfileManager = Search(SysProfileManagers, ProfileManager);
            if (FindProfileManager != null)
            {
                ProfileFileManager.RemoveSysProfile(ProfileManager.PROFILE);
                SysProfileManagers.Remove(FindProfileManager);
            }
        }

        /// <summary>
        /// Unlike the system path, no flag is checked, so the application bytes are always
        /// rewritten.
        /// </summary>
        public void UpdateAppProfileManager(Mx5ProfileManager ProfileManager)
        {
            Mx5ProfileManager FindProfileManager = Search(AppProfileManagers, ProfileManager);
            if (FindProfileManager != null)
            {
                AppProfileManagers.Remove(FindProfileManager);
            }

            AppProfileManagers.Add(ProfileManager);
            ProfileFileManager.UpdateAppProfile(ProfileManager.PROFILE);
        }

        /// <summary>
        /// Acts only when an entry with the same ID is listed, and it edits the bytes before the
        /// list.
        /// </summary>
        public void RemoveAppProfileManager(Mx5ProfileManager ProfileManager)
        {
            Mx5ProfileManager FindProfileManager = Search(AppProfileManagers, ProfileManager);
            if (FindProfileManager != null)
            {
                ProfileFileManager.RemoveAppProfile(ProfileManager.PROFILE);
                AppProfileManagers.Remove(FindProfileManager);
            }
        }

        /// <summary>
        /// The list becomes empty, so any later Get, Update or Remove call on system profiles
        /// works on an empty list.
        /// </summary>
        public void ClearSysProfileManagers()
        {
            SysProfileManagers = new List<Mx5ProfileManager>();
            // The system bytes are cleared only when the file manager's clear flag allows it,
            // while the list is emptied regardless.
            ProfileFileManager.ClearSysFile();
        }

        /// <summary>
        /// The list becomes empty, so any later call on application profiles works on an empty
        /// list. ClearAppFile always clears the bytes.
        /// </summary>
        public void ClearAppProfileManagers()
        {
            AppProfileManagers = new List<Mx5ProfileManager>();
            ProfileFileManager.ClearAppFile();
        }

        /// <summary>
        /// Takes effect only when the file manager's system write flag is true.
        /// </summary>
        public void SyncSysFile()
        {
            ProfileFileManager.SyncSysFile();
        }

        public void SyncAppFile()
        {
            ProfileFileManager.SyncAppFile();
        }

        /// <summary>
        /// Matches by profile ID alone and returns the first hit, or null.
        /// </summary>
        private Mx5ProfileManager Search(List<Mx5ProfileManager> ProfileManagers, Mx5ProfileManager ProfileManager)
        {
            foreach (Mx5ProfileManager _ProfileManager in ProfileManagers)
            {
                if (_ProfileManager.PROFILE.ID == ProfileManager.PROFILE.ID)
                {
                    return _ProfileManager;
                }
            }
            return null;
        }
    }
}
