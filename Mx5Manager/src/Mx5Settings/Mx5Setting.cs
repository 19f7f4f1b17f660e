/*
 * Adds a display name and a key to the raw bytes. Declares how a setting turns back into a
 * profile, merges a newer copy of itself and rebuilds its bytes.
 */
using System;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    public abstract class Mx5Setting : Mx5SettingVal
    {
        private string Name;
        private Mx5SettingKey Key;

        public Mx5Setting(UInt16 Id, UInt16 No)
            : base()
        {
            Key = new Mx5SettingKey(Id, No);
        }

        public Mx5Setting(Mx5SettingKey Key)
            : base()
        {
            this.Key = new Mx5SettingKey(Key.ID, Key.NO);
        }
        /// <summary>
        /// Takes the key ID from the profile with number 0, and the value bytes straight from the
        /// profile's VAL.V.
        /// </summary>
        public Mx5Setting(Mx5BL3Profile Profile)
            : base()
        {
            Key = new Mx5SettingKey(Profile.ID, 0);
            BYTES = Profile.VAL.V;
        }

        public Mx5SettingKey KEY
        {
            get { return this.Key; }
        }

        public virtual string NAME
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        public abstract Mx5BL3Profile GetProfile();
        public abstract Mx5Setting Update(Mx5Setting NewSetting);

        public abstract void Refresh();
    }
}
