/*
 * Keeps two pairs of byte buffers, each holding serialized profiles laid end to end. SysFile0 and
 * AppFile0 are the device copies, and SysFile and AppFile are the working copies that update and
 * remove calls replace with new arrays. An update removes the entry with the same ID and then
 * appends the new bytes, and a sync points the device slot at the current working array. Editing,
 * syncing and clearing the system buffer each depend on a flag, while the application buffer has
 * no such checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DraveDor;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager
{
    public class Mx5ProfileFileManager
    {
        private byte[] SysFile0;
        private byte[] AppFile0;
        private byte[] SysFile;
        private byte[] AppFile;
        private bool SysFileClearFlag;
        private bool SysFileWriteFlag;
        private bool AppFileWriteFlag;

        /// <summary>
        /// Both copies start as the same array references. Remove and Add build new arrays rather
        /// than writing into the old ones, so the device copy keeps the constructor's content until
        /// a sync.
        /// </summary>
        public Mx5ProfileFileManager(byte[] SysFile, byte[] AppFile)
        {
            SysFile0 = SysFile;
            AppFile0 = AppFile;
            this.SysFile = SysFile;
            this.AppFile = AppFile;
        }

        public byte[] SYSFILE
        {
            get { return SysFile; }
            set { SysFile = value; }
        }

        public byte[] APPFILE
        {
            get { return AppFile; }
            set { AppFile = value; }
        }

        public bool SYSFILE_WRITE_FLAG
        {
            get { return SysFileWriteFlag; }
            set { SysFileWriteFlag = value; }
        }

        public bool APPFILE_WRITE_FLAG
        {
            get { return AppFileWriteFlag; }
            set { AppFileWriteFlag = value; }
        }

        /// <summary>
        /// Parses the device copy, which holds what was passed in or what was last synced, not the
        /// pending edits.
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

        /// <summary>
        /// Does nothing unless SYSFILE_WRITE_FLAG has been set to true.
        /// </summary>
        public void UpdateSysProfile(Mx5BL3Profile Profile)
        {
            if (SysFileWriteFlag == true)
            {
                SysFile = UpdateFile(SysFile, Profile);
            }
        }

        /// <summary>
        /// Does nothing unless SYSFILE_WRITE_FLAG has been set to true.
        /// </summary>
        public void RemoveSysProfile(Mx5BL3Profile Profile)
        {
            if (SysFileWriteFlag == true)
            {
                SysFile = Remove(SysFile, Profile);
            }
        }

        public void UpdateAppProfile(Mx5BL3Profile Profile)
        {
            AppFile = UpdateFile(AppFile, Profile);
        }

        public void RemoveAppProfile(Mx5BL3Profile Profile)
        {
            AppFile = Remove(AppFile, Profile);
        }

        /// <summary>
        /// Clears only when SysFileClearFlag is true, and this class never sets that flag.
        /// </summary>
        public void ClearSysFile()
        {
            if (SysFileClearFlag == true)
            {
                SysFile = null;
            }
        }

        /// <summary>
        /// Assigns the reference rather than copying it. Later edits produce new working arrays, so
        /// the two slots separate again after the next change.
        /// </summary>
        public void SyncSysFile()
        {
            if (SysFileWriteFlag == true)
            {
                SysFile0 = SysFile;
            }
        }

        public void ClearAppFile()
        {
            AppFile = null;
        }

        public void SyncAppFile()
        {
            AppFile0 = AppFile;
        }

        /// <summary>
        /// Assumes the buffer is exactly the parsed profiles back to back. The offset i is the sum
        /// of the byte lengths of the profiles before the current one. Example with profiles of 10,
        /// 6 and 8 bytes: removing the second gives i = 10 and an 18-byte buffer, with bytes 0..9
        /// copied first and then bytes 16..23 copied to position 10. Only the first matching ID is
        /// removed. A null or unparsable buffer gives null, and an ID with no match returns the
        /// same array.
        /// </summary>
        private byte[] Remove(byte[] File, Mx5BL3Profile Profile)
        {
            if (File == null)
            {
                return null;
            }

            List<Mx5BL3Profile> Profiles = DraveDorApi.GetProfiles(File);
            if (Profiles == null)
            {
                return null;
            }

            int i = 0;
            foreach (Mx5BL3Profile _Profile in Profiles)
            {
                if (_Profile.ID == Profile.ID)
                {
                    byte[] Buffer = new byte[File.Length - _Profile.GetBytes().Length];
                    Array.Copy(File, Buffer, i);
                    Array.Copy(File, i + _Profile.GetBytes().Length, Buffer, i, File.Length - i - _Profile.GetBytes().Length);
                    return Buffer;
                }
                i += _Profile.GetBytes().Length;
            }
            return File;
        }

        /// <summary>
        /// Appends at the end. A null buffer yields just the profile's own bytes.
        /// </summary>
        private byte[] Add(byte[] File, Mx5BL3Profile Profile)
        {
            if (File == null)
            {
                return Profile.GetBytes();
            }
            else
            {
                byte[] Buffer = new byte[File.Length + Profile.GetBytes().Length];
                Array.Copy(File,Buffer,File.Length);
                Array.Copy(Profile.GetBytes(), 0, Buffer, File.Length, Profile.GetBytes().Length);
                return Buffer;
            }
        }

        /// <summary>
        /// Replacing an entry this way moves it to the end of the buffer. If Remove returned null
        /// because parsing failed, the result holds only the new profile.
        /// </summary>
        private byte[] UpdateFile(byte[] File, Mx5BL3Profile Profile)
        {
            byte[] Buffer = Remove(File, Profile);
            return Add(Buffer, Profile);
        }
    }
}
