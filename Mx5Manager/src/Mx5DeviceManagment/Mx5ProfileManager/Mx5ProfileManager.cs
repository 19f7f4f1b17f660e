/*
 * Pairs one binary BL3 profile with its XML definition and checks the profile through the
 * definition's own Validate method.
 */
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager
{
    public class Mx5ProfileManager
    {
        private Mx5XmlProfile XmlProfile;
        private Mx5BL3Profile Bl3Profile;

        /// <summary>
        /// Leaves XmlProfile null, so XMLPROFILE must be set before the instance Validate is
        /// called, because Validate dereferences it.
        /// </summary>
        public Mx5ProfileManager(Mx5BL3Profile Bl3Profile)
        {
            this.Bl3Profile = Bl3Profile;
            this.XmlProfile = null;
        }

        public Mx5ProfileManager(Mx5BL3Profile Bl3Profile, Mx5XmlProfile XmlProfile)
        {
            this.Bl3Profile = Bl3Profile;
            this.XmlProfile = XmlProfile;
        }

        public Mx5BL3Profile PROFILE
        {
            get { return this.Bl3Profile; }
            set { this.Bl3Profile = value; }
        }

        public Mx5XmlProfile XMLPROFILE
        {
            get { return this.XmlProfile; }
            set { this.XmlProfile = value; }
        }

        public bool Validate()
        {
            return Validate(XmlProfile, Bl3Profile);
        }

        /// <summary>
        /// Static form for checking a profile without building a manager; XmlProfile must not be
        /// null.
        /// </summary>
        public static bool Validate(Mx5XmlProfile XmlProfile, Mx5BL3Profile Bl3Profile)
        {
            return XmlProfile.Validate(Bl3Profile);
        }
    }
}
