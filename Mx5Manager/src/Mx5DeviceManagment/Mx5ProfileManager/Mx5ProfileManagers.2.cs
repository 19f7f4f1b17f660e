/*
 * Keeps validated profile managers for the system and application files on top of one
 * Mx5ProfileFileManager, so each list changes together with its byte file. The constructor loads
 * the XML profile definitions and parses each given file. It keeps only the profiles that pass
 * validation against the definition looked up for them. Later updates and removals change the
 * list, then pass the same profile to the file manager. All lookups go by profile ID.
 */
using System.Collections.Generic;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;
using DraveDor.Mx5Xml;

namespace Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager
{
    public class Mx5ProfileManagers
    {
        /// <summary>
        /// Owns the byte files; every list change below is mirrored here.
        /// </summary>
        private Mx5ProfileFileManager ProfileFileManager;
        private List<Mx5ProfileManager> SysProfileManagers;
        private List<Mx5ProfileManager> AppProfileManagers;

        /// <summary>
        /// XML definitions, read once in the constructor and used to find the definition for each
        /// parsed profile.
        /// </summary>
        private Mx5XmlProfiles XmlProfiles;

        public Mx5ProfileManagers(byte[] SysFile, byte[] AppFile)
        {            
            XmlProfiles = new Mx5XmlProfiles();
            XmlProfiles.Read();

            ProfileFileManager = new Mx5ProfileFileManager(SysFile, AppFile);

            SysProfileManagers = new List<Mx5ProfileManager>();
            AppProfileManagers = new List<Mx5ProfileManager>();

            Mx5ProfileManager mx5ProfileManager;

            // A null file leaves its list empty, not null.
            if (SysFile != null)
            {
                foreach (Mx5BL3Profile Profile in ProfileFileManager.GetManagerSysProfiles())
                {
                    // The definition entry comes from XmlProfiles.Get for the profile; the factory
                    // turns its ID and XMLDEF into an XML profile object.
                    mx5ProfileManager = new Mx5ProfileManager(Profile, Mx5XmlProfileFactory.GetXmlProfile(XmlProfiles.Get(Profile).ID, XmlProfiles.Get(Profile).XMLDEF));
                    // A profile that fails validation is left out of the list but stays in the
                    // file bytes, so SYSFILE still returns it.
                    if (mx5ProfileManager.Validate())
                        SysProfileManagers.Add(mx5ProfileManager);
                }
            }

            Mx5ProfileManager AppProfileManager;

            if (AppFile != null)
            {
                foreach (Mx5BL3Profile Profile in ProfileFileManager.GetManagerAppProfiles())
                {                    
                    AppProfileManager = new Mx5ProfileManager(Profile, Mx5XmlProfileFactory.GetXmlProfile(XmlProfiles.Get(Profile).ID, XmlProfiles.Get(Profile).XMLDEF));
                    if (AppProfileManager.Validate())
                        AppProfileManagers.Add(AppProfileManager);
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
        /// Linear search that returns the first manager whose profile ID matches, or null; the
        /// overloads below reduce a profile or a manager to its ID.
        /// </summary>
        public Mx5ProfileManager GetSysProfileManager(ushort Id)
        {
            foreach (Mx5ProfileManager ProfileManager in SysProfileManagers)
            {
                if (ProfileManager.PROFILE.ID == Id) return ProfileManager;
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

        public Mx5ProfileManager GetAppProfileManager(ushort Id)
        {
            foreach (Mx5ProfileManager ProfileManager in AppProfileManagers)
            {
                if (ProfileManager.PROFILE.ID == Id) return ProfileManager;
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
        /// Replaces any manager with the same profile ID and appends the new one at the end. The
        /// list always changes, but the file changes only while the file manager's
        /// SYSFILE_WRITE_FLAG is set.
        /// </summary>
        public void UpdateSysProfileManager(Mx5ProfileManager ProfileManager)
        {
            Mx5ProfileManager OldProfileManager = Search(SysProfileManagers, ProfileManager);
            if (OldProfileManager != null)
            {
                SysProfileManagers.Remove(OldProfileManager);
            }
            SysProfileManagers.Add(ProfileManager);
            ProfileFileManager.UpdateSysProfile(ProfileManager.PROFILE);
        }
        /// <summary>
        /// Does nothing when no manager with that ID is listed. Otherwise the profile is removed
        /// from the file, again subject to the write flag, and the listed manager is dropped.
        /// </summary>
        public void RemoveSysProfileManager(Mx5ProfileManager ProfileManager)
        {
            Mx5ProfileManager OldProfileManager = Search(SysProfileManagers, ProfileManager);
            if (OldProfileManager != null)
            {
                ProfileFileManager.RemoveSysProfile(ProfileManager.PROFILE);
                SysProfileManagers.Remove(OldProfileManager);
            }
        }

        /// <summary>
        /// Works like the system version, except that the application file is always updated.
        /// </summary>
        public void UpdateAppProfileManager(Mx5ProfileManager ProfileManager)
        {
            Mx5ProfileManager OldProfileManager = Search(AppProfileManagers, ProfileManager);
            if (OldProfileManager != null)
            {
                AppProfileManagers.Remove(OldProfileManager);
            }
            AppProfileManagers.Add(ProfileManager);
            ProfileFileManager.UpdateAppProfile(ProfileManager.PROFILE);
        }
        public void RemoveAppProfileManager(Mx5ProfileManager ProfileManager)
        {
            Mx5ProfileManager OldProfileManager = Search(AppProfileManagers, ProfileManager);
            if (OldProfileManager != null)
            {
                ProfileFileManager.RemoveAppProfile(ProfileManager.PROFILE);
                AppProfileManagers.Remove(OldProfileManager);
            }
        }

        /// <summary>
        /// Empties the list, then asks the file manager to clear the
        /// system file, which happens only when its clear flag is set.
        /// </summary>
        public void ClearSysProfileManagers()
        {
            SysProfileManagers.Clear();
            ProfileFileManager.ClearSysFile();
        }

        /// <summary>
        /// The application file is nulled unconditionally.
        /// </summary>
        public void ClearAppProfileManagers()
        {
            AppProfileManagers.Clear();
            ProfileFileManager.ClearAppFile();
        }

        public void SyncSysFile()
        {
            ProfileFileManager.SyncSysFile();
        }

        public void SyncAppFile()
        {
            ProfileFileManager.SyncAppFile();
        }

        /// <summary>
        /// Matches by profile ID, not by reference, so a new manager object replaces the old one
        /// for the same profile.
        /// </summary>
        private Mx5ProfileManager Search(List<Mx5ProfileManager> ProfileManagers, Mx5ProfileManager ProfileManager)
        {
            foreach (Mx5ProfileManager Manager in ProfileManagers)
            {
                if (Manager.PROFILE.ID == ProfileManager.PROFILE.ID) return Manager;
            }
            return null;
        }
    }
}
