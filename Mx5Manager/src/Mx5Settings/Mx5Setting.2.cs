/*
 * Base class for a device setting: a key made of an id and a number, plus the raw bytes inherited
 * from Mx5SettingVal. Subclasses turn their bytes back into a profile, merge a newer setting of
 * the same kind, and write their cached fields back into the bytes.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public abstract class Mx5Setting: Mx5SettingVal
    {
        private String Name;
        private Mx5SettingKey Key;

        public Mx5Setting(UInt16 Id, UInt16 No)
        {
            Key = new Mx5SettingKey(Id, No);
        }

        public Mx5Setting(Mx5SettingKey Key)
        {
            this.Key = new Mx5SettingKey(Key.ID, Key.NO);
        }

        public Mx5Setting(Mx5BL3Profile Profile)
        {
            // A setting built from a profile always gets number 0 and takes the profile value's V
            // array as its raw bytes.
            Key = new Mx5SettingKey(Profile.ID, 0);
            BYTES = Profile.VAL.V;
        }

        public Mx5SettingKey KEY
        {
            get { return Key; }
        }

        public virtual String NAME
        {
            set { Name = value; }
            get { return Name; }
        }

        public abstract Mx5BL3Profile GetProfile();
        /// <summary>
        /// In the subclasses shown, this returns the new setting when it changed something and null
        /// when nothing differed.
        /// </summary>
        public abstract Mx5Setting Update(Mx5Setting NewSetting);
        public abstract void Refresh();
        
    }
}
