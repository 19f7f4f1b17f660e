/*
 * Turns a raw profile file into setting objects and turns settings back into profiles, both by
 * handing the work to DraveDorApi and Mx5DeviceManager. It also looks up settings by key and
 * splits two setting lists into removed, changed and added entries. To find changes it calls each
 * setting's own Update override, so what counts as a change is up to each setting type. It also
 * defines two VID/PID list settings, which parse their bytes into 32-bit values through
 * Mx5VidPidList.
 */
using System;
using System.Collections.Generic;

using DraveDor;
using DraveDor.Mx5Profile;
using Mx5Manager.Mx5DeviceManagment;


namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingFactory
    {
        #region Static methods
        /// <summary>
        /// Parses the file into profiles with DraveDorApi.GetProfiles, then lets Mx5DeviceManager
        /// build the settings; how empty or malformed input is handled depends on those two calls.
        /// </summary>
        public static List<Mx5Setting> File2Settings(Byte[] file)
        {
            return Mx5DeviceManager.Profiles2Settings(DraveDorApi.GetProfiles(file));
        }

        /// <summary>
        /// Goes in the opposite direction from File2Settings, but stops at profiles and does not
        /// produce file bytes.
        /// </summary>
        public static List<Mx5BL3Profile> Settings2Profiles(List<Mx5Setting> Settings)
        {
            return Mx5DeviceManager.Settings2Profiles(Settings);
        }

        /// <summary>
        /// A null list or no key match both yield null.
        /// </summary>
        public static Mx5Setting GetSetting(List<Mx5Setting> Settings, Mx5SettingKey Key)
        {
            if (Settings != null)
            {
                foreach (Mx5Setting Setting in Settings)
                {
                    // Keys are matched with the key's Equal method, not by reference, and the
                    // first match wins when keys repeat; a null Key throws once the list has
                    // entries.
                    if (Key.Equal(Setting.KEY))
                        return Setting;
                }
            }

            return null;
        }

        /// <summary>
        /// Each output list stays null rather than empty when it has no entries. When Old is null,
        /// all of New counts as added, and the reverse; no updates are applied then.
        /// </summary>
        public static void CompareSettings(List<Mx5Setting> Old, List<Mx5Setting> New, out List<Mx5Setting> Removed, out List<Mx5Setting> Changed, out List<Mx5Setting> Added)
        {
            Removed = null;
            Changed = null;
            Added = null;

            if (Old == null)
            {
                Added = New;
                return;
            }

            if(New == null)
            {
                Removed = Old;
                return;
            }
            
            // Each old setting is checked against every new one, so 10 old and 12 new settings
            // take up to 120 key checks.
            foreach(Mx5Setting setting_i in Old)
            {
                Boolean found = false;
                foreach(Mx5Setting setting_j in New)
                {
                    if(setting_i.KEY.Equal(setting_j.KEY))
                    {
                        // Update is called on the old object and changes it in place, so Old ends
                        // up holding the new values.
                        Mx5Setting setting = UpdateSetting(setting_i, setting_j);
                        // A null from Update means the values were equal, so the pair counts as
                        // matched but not changed.
                        if (setting != null)
                        {
                            if (Changed == null) Changed = new List<Mx5Setting>();

                            Changed.Add(setting);
                        }
                        found = true;
                        // Only the first new setting with a matching key is used; any later ones
                        // with the same key are never compared.
                        break;
                    }
                }

                if (!found)
                {
                    if (Removed == null) Removed = new List<Mx5Setting>();

                    Removed.Add(setting_i);
                }
            }

            // A second pass is needed because the first only walks Old and cannot find keys that
            // exist only in New.
            foreach (Mx5Setting setting_i in New)
            {
                Boolean found = false;
                // This pass only matches keys and never calls Update, so it changes no setting.
                foreach (Mx5Setting setting_j in Old)
                {
                    if (setting_i.KEY.Equal(setting_j.KEY))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    if (Added == null) Added = new List<Mx5Setting>();

                    Added.Add(setting_i);
                }
            }
        }

        /// <summary>
        /// The old setting's override compares the two and returns either the setting to upload or
        /// null; a null Old throws.
        /// </summary>
        public static Mx5Setting UpdateSetting(Mx5Setting Old, Mx5Setting New)
        {
            return Old.Update(New);
        }

        public static List<Mx5Setting> UpdateSettings(List<Mx5Setting> Old, List<Mx5Setting> Cur)
        {
            List<Mx5Setting> Changed = null;
            
            foreach (Mx5Setting setting in Old)
            {
            }

            return Changed;
        }
        #endregion
    }

    [Serializable]
    public class Mx5VidPidList
    {
        /// <summary>
        /// Stays null, not empty, until the first value is added.
        /// </summary>
        private List<UInt32> VidPids;

        public Mx5VidPidList()
        {
            this.VidPids = null;
        }

        /// <summary>
        /// Reads one 4-byte value per step; a length not divisible by 4 throws on the last partial
        /// value. A null or empty array leaves the list null.
        /// </summary>
        public Mx5VidPidList(Byte[] VidPids)
        {
            if (VidPids != null && VidPids.Length > 0)
            {
                for(Int32 i = 0; i < VidPids.Length; i += 4)
                {
                    if (this.VidPids == null)
                        this.VidPids = new List<UInt32>();

                    // BitConverter reads in the machine's byte order; an 8-byte array is read at
                    // offsets 0 and 4 and gives two values.
                    this.VidPids.Add(BitConverter.ToUInt32(VidPids, i));
                }
            }
            else
                this.VidPids = null;
        }

        public List<UInt32> VIDPIDS
        {
            get
            {
                // Returns the live list, so a caller's edits change this object.
                return VidPids;
            }
        }

        public void Add(UInt32 VidPid)
        {
            if (VidPids == null)
                VidPids = new List<UInt32>();

            VidPids.Add(VidPid);
        }

        /// <summary>
        /// Concatenates both lists keeping duplicates and order; returns null when both are null or
        /// empty.
        /// </summary>
        public static List<T> Merge<T>(List<T> a1, List<T> a2)
        {
            List<T> merged = null;

            if (a1 != null)
            {
                foreach (T val in a1)
                {
                    // The list is created only when an element arrives, so two empty inputs still
                    // give null.
                    if (merged == null) merged = new List<T>();

                    merged.Add(val);
                }
            }

            if (a2 != null)
            {
                foreach (T val in a2)
                {
                    if (merged == null) merged = new List<T>();

                    merged.Add(val);
                }
            }

            return merged;
        }
    }

    /// <summary>
    /// The list is parsed once at construction; Update and Refresh leave both it and BYTES
    /// unchanged.
    /// </summary>
    [Serializable]
    public class Mx5SettingVidPidList1 : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x4003;
        public const UInt16 SETTING_NO = 0x0000;
        /// <summary>
        /// SSID and SINDEX are aliases for the ID and the number.
        /// </summary>
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        private Mx5VidPidList VidPids;

        public Mx5SettingVidPidList1(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // Parses BYTES as it stands after the base constructor has run.
            this.VidPids = new Mx5VidPidList(BYTES);
            NAME = "VID/PID List 1";
        }

        public List<UInt32> VIDPIDS
        {
            get
            {
                // Null when BYTES was null or empty at construction.
                return VidPids.VIDPIDS;
            }
        }

        public override Mx5BL3Profile GetProfile()
        {
            // Packs BYTES under tag 0x24, and its length is cast to one byte, so it must stay
            // within 255.
            return new Mx5BL3Profile
            (
                new Mx5BL3ProfileID(SETTING_ID),
                new Mx5TLV(0x24, (Byte)BYTES.Length, BYTES)
            );
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            // The cast throws InvalidCastException when NewSetting is of another setting type.
            Mx5SettingVidPidList1 setting = (Mx5SettingVidPidList1)NewSetting;

            return null;
        }

        public override void Refresh()
        {

        }
    }

    [Serializable]
    public class Mx5SettingVidPidList2 : Mx5Setting
    {
        /// <summary>
        /// The same layout as list 1; only the ID 0x4004 and the name differ.
        /// </summary>
        public const UInt16 SETTING_ID = 0x4004;
        public const UInt16 SETTING_NO = 0x0000;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        private Mx5VidPidList VidPids;

        public Mx5SettingVidPidList2(Mx5BL3Profile Profile)
            : base(Profile)
        {
            // Like list 1, this list is parsed once from BYTES as they stand when the constructor
            // runs.
            this.VidPids = new Mx5VidPidList(BYTES);
            NAME = "VID/PID List 2";
        }

        public List<UInt32> VIDPIDS
        {
            get
            {
                return VidPids.VIDPIDS;
            }
        }

        public override Mx5BL3Profile GetProfile()
        {
            // Uses the same tag 0x24 and one-byte length as list 1, under this class's own ID.
            return new Mx5BL3Profile
            (
                new Mx5BL3ProfileID(SETTING_ID),
                new Mx5TLV(0x24, (Byte)BYTES.Length, BYTES)
            );
        }
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingVidPidList2 setting = (Mx5SettingVidPidList2)NewSetting;

            return null;
        }

        public override void Refresh()
        {

        }
    }
}
