/*
 * Converts between profile files, profile lists and setting lists, and compares two setting lists
 * to find what to write. File2Settings parses a file into profiles through the core API and passes
 * them to the device manager for conversion; Settings2Profiles delegates the reverse.
 * CompareSettings pairs old and new settings by key and lets each old setting's Update decide
 * whether the pair counts as changed.
 */
using System.Collections.Generic;

using DraveDor.Mx5Profile;
using DraveDor;
using Mx5Manager.Mx5DeviceManagment;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingFactory
    {
        public static List<Mx5Setting> File2Settings(byte[] file) {
            List<Mx5BL3Profile> profiles = DraveDor.DraveDorApi.GetProfiles(file);
            return Mx5DeviceManager.Profiles2Settings(profiles);
        }

        public static List<Mx5BL3Profile> Settings2Profiles(List<Mx5Setting> Settings){
            return Mx5DeviceManager.Settings2Profiles(Settings);
        }

        /// <summary>
        /// Searches linearly by key content. The first match wins when keys repeat, and a null list
        /// or no match gives null.
        /// </summary>
        public static Mx5Setting GetSetting(List<Mx5Setting> Settings, Mx5SettingKey Key) {
            if (Settings != null) {
                foreach (Mx5Setting setting in Settings) {
                    if (Key.Equal(setting.KEY)) {
                        return setting;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each out list stays null, not empty, when nothing falls into it. With Old null, Added is
        /// the New list itself; with New null, Removed is Old. Example: Old {A, B} and New {B', C},
        /// where B' differs, give Removed {A}, Changed {B'}, Added {C}.
        /// </summary>
        public static void CompareSettings(List<Mx5Setting> Old, List<Mx5Setting> New
            , out List<Mx5Setting> Removed
            , out List<Mx5Setting> Changed
            , out List<Mx5Setting> Added) {

            Removed = null;
            Changed = null;
            Added = null;

            if (Old == null) {
                Added = New;
                return;
            }
            else if (New == null) {
                Removed = Old;
                return;
            }

            Mx5Setting retrieved;

            foreach (Mx5Setting old in Old) {
                bool found = false;
                foreach (Mx5Setting cur in New) {
                    if (old.KEY.Equal(cur.KEY)) {
                        // Update changes the old setting in place, so Old ends up carrying the new
                        // values of changed entries.
                        retrieved = Mx5SettingFactory.UpdateSetting(old, cur);
                        if (retrieved != null) {
                            if (Changed == null) {
                                Changed = new List<Mx5Setting>();
                            }
                            Changed.Add(retrieved);
                        }

                        found = true;
                        break;
                    }
                }
                // no setting with same key was found:
                if (!found) {
                    if (Removed == null) {
                        Removed = new List<Mx5Setting>();
                    }
                    Removed.Add(old);
                }
            }

            // This second pass only tests key membership, with no update, to collect keys present
            // only in New.
            foreach (Mx5Setting cur in New) {
                bool found = false;
                foreach (Mx5Setting old in Old) {
                    if (cur.KEY.Equal(old.KEY)) {
                        found = true;
                        break;
                    }
                }

                // no setting with the same key was found:
                if (!found) {
                    if (Added == null) {
                        Added = new List<Mx5Setting>();
                    }
                    Added.Add(cur);
                }
            }
        }

        public static Mx5Setting UpdateSetting(Mx5Setting Old, Mx5Setting New) {
            return Old.Update(New);
        }

        public static List<Mx5Setting> UpdateSettings(List<Mx5Setting> Old, List<Mx5Setting> Cur) {
            List<Mx5Setting> updSettings = null;

            foreach (Mx5Setting old in Old) {
            }

            return updSettings;
        }
    }
}
