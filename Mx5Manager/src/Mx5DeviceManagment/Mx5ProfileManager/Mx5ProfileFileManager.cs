/*
 * Holds a device's system and application profile files as raw byte arrays and edits them one
 * profile at a time. Each file is kept twice. The bytes as first given (SysFile0, AppFile0) are
 * read by the GetDevice methods. A working copy (SysFile, AppFile) is read by the GetManager
 * methods and changed by the Update and Remove methods. SyncSysFile and SyncAppFile copy the
 * working reference over the original. System-file edits and syncs take effect only while
 * SYSFILE_WRITE_FLAG is set; application-file ones always do.
 */
using System;
using System.Collections.Generic;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager
{
    public class Mx5ProfileFileManager
    {
        /// <summary>
        /// Bytes as passed to the constructor, replaced only by SyncSysFile or SyncAppFile; the
        /// working arrays start out as the same references.
        /// </summary>
        private byte[] SysFile0;
        private byte[] AppFile0;
        private byte[] SysFile;
        private byte[] AppFile;

        /// <summary>
        /// Gates ClearSysFile, as SysFileWriteFlag gates system-file updates, removals and syncs.
        /// </summary>
        private bool SysFileClearFlag;
        private bool SysFileWriteFlag;
        private bool AppFileWriteFlag;

        public Mx5ProfileFileManager(byte[] SysFile, byte[] AppFile)
        {
            this.SysFile0 = SysFile;
            this.AppFile0 = AppFile;

            this.SysFile = SysFile;
            this.AppFile = AppFile;
        }

        public byte[] SYSFILE
        {
            get { return this.SysFile; }
            set { this.SysFile = value; }
        }

        public byte[] APPFILE
        {
            get { return this.AppFile; }
            set { this.AppFile = value; }
        }

        public bool SYSFILE_WRITE_FLAG
        {
            get { return this.SysFileWriteFlag; }
            set { this.SysFileWriteFlag = value; }
        }

        public bool APPFILE_WRITE_FLAG
        {
            get { return this.AppFileWriteFlag; }
            set { this.AppFileWriteFlag = value; }
        }

        /// <summary>
        /// Each Get method parses its file anew with DraveDorApi.GetProfiles on every call.
        /// </summary>
        public List<Mx5BL3Profile> GetDeviceSysProfiles()
        {
            return DraveDorApi.GetProfiles(SysFile0);
        }

        public List<Mx5BL3Profile> GetDeviceAppProfiles()
        {
            return DraveDorApi.GetProfiles(AppFile0);
        }

        public List<Mx5BL3Profile> GetManagerSysProfiles()
        {
            return DraveDorApi.GetProfiles(SysFile);
        }

        public List<Mx5BL3Profile> GetManagerAppProfiles()
        {
            return DraveDorApi.GetProfiles(AppFile);
        }

        public void UpdateSysProfile(Mx5BL3Profile Profile)
        {
            if (this.SysFileWriteFlag)
                SysFile = UpdateFile(SysFile, Profile);
        }
        public void RemoveSysProfile(Mx5BL3Profile Profile)
        {
            if (this.SysFileWriteFlag)
                SysFile = Remove(SysFile, Profile);
        }

        public void UpdateAppProfile(Mx5BL3Profile Profile)
        {
            AppFile = UpdateFile(AppFile, Profile);
        }
        public void RemoveAppProfile(Mx5BL3Profile Profile)
        {
            AppFile = Remove(AppFile, Profile);
        }

        public void ClearSysFile()
        {
            if (SysFileClearFlag)
                SysFile = null;
        }

        /// <summary>
        /// Copies only the reference, so both fields point to one array until the next edit
        /// replaces the working copy.
        /// </summary>
        public void SyncSysFile()
        {
            if (SysFileWriteFlag)
                SysFile0 = SysFile;            
        }

        public void ClearAppFile()
        {
            this.AppFile = null;
        }

        public void SyncAppFile()
        {
            this.AppFile0 = AppFile;
        }

        private byte[] Remove(byte[] File, Mx5BL3Profile Profile)
        {
            // A null file yields null, as do bytes that GetProfiles returns no list for; an ID not
            // in the file returns the same array unchanged.
            if (File == null) return null;
            List<Mx5BL3Profile> Profiles = DraveDorApi.GetProfiles(File);
            if (Profiles == null) return null;

            // Byte position of the current profile, found by summing the lengths of the profiles
            // before it, which assumes the profiles lie back to back in list order. Example: with
            // profiles of 10, 8 and 12 bytes, removing the second gives offset 10 and a 22-byte
            // array; the first 10 bytes are copied, then the 12 bytes from position 18 go to
            // position 10.
            int offset = 0;
            foreach (Mx5BL3Profile Value in Profiles)
            {
                // Only the first profile with a matching ID is cut out.
                if (Value.ID == Profile.ID)
                {
                    byte[] NewBytes = new byte[File.Length - Value.GetBytes().Length];
                    Array.Copy(File, NewBytes, offset);                         //Before selected profile in file
                    Array.Copy(File, offset + Value.GetBytes().Length, NewBytes, offset, File.Length - offset - Value.GetBytes().Length);    //After selected profile in file
                    return NewBytes;
                }
                offset = offset + Value.GetBytes().Length;
            }
            return File;
        }

        private byte[] Add(byte[] File, Mx5BL3Profile Profile)
        {
            // With no file yet, the profile's bytes alone become the file.
            if (File == null) return Profile.GetBytes();

            byte[] NewBytes = new byte[File.Length + Profile.GetBytes().Length];
            Array.Copy(File, NewBytes, File.Length);
            Array.Copy(Profile.GetBytes(), 0, NewBytes, File.Length, Profile.GetBytes().Length);

            return NewBytes;
        }

        private byte[] UpdateFile(byte[] File, Mx5BL3Profile Profile)
        {
            // Removing first keeps at most one profile per ID, and the updated profile moves to
            // the end of the file. Remove and Add build new arrays rather than writing into the
            // old one, so an array stored as the original is not altered by later edits.
            byte[] NewBytes = Remove(File, Profile);    //Remove existed Profile
            return Add(NewBytes, Profile);              //Add new Profile
        }
    }
}
