/*
 * Definition type the factory builds for profile ID 0x0000; it accepts every profile and keeps the
 * base defaults.
 */
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
    /// <summary>
    /// 0x0000 - Theme
    /// </summary>
    public class Mx5XmlProfileTheme : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileTheme

}//namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
