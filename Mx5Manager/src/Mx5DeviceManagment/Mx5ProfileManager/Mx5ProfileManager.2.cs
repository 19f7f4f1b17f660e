/*
 * Pairs one binary profile with the XML profile definition it is checked against, and delegates
 * validation to that definition's Validate.
 */
using DraveDor;
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager
{
    public class Mx5ProfileManager
    {
        private Mx5XmlProfile XmlProfile;
        private Mx5BL3Profile Bl3Profile;

        /// <summary>
        /// The XML profile starts null here, so Validate throws a NullReferenceException until
        /// XMLPROFILE is assigned.
        /// </summary>
        public Mx5ProfileManager(Mx5BL3Profile Bl3Profile)
        {
            this.Bl3Profile = Bl3Profile;
            XmlProfile = null;
        }

        public Mx5ProfileManager(Mx5BL3Profile Bl3Profile, Mx5XmlProfile XmlProfile)
        {
            this.Bl3Profile = Bl3Profile;
            this.XmlProfile = XmlProfile;
        }

        public Mx5BL3Profile PROFILE
        {
            get { return Bl3Profile; }
            set { Bl3Profile = value; }
        }

        public Mx5XmlProfile XMLPROFILE
        {
            get { return XmlProfile; }
            set { XmlProfile = value; }
        }

        public bool Validate()
        {
            return Validate(XmlProfile, Bl3Profile);
        }

        /// <summary>
        /// The static form lets a caller check any pair without building a manager.
        /// </summary>
        public static bool Validate(Mx5XmlProfile XmlProfile, Mx5BL3Profile Bl3Profile)
        {
            return XmlProfile.Validate(Bl3Profile);
        }
    }
}
