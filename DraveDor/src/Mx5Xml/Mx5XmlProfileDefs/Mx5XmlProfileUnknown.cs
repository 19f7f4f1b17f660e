/*
 * Fallback profile definition whose Validate accepts any profile without checks.
 */
using DraveDor.Mx5Profile;
using DraveDor.Mx5Define;

namespace	DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
	public class Mx5XmlProfileUnknown : Mx5XmlProfile
	{
		// PUBLIC METHODS
		public override bool Validate(Mx5BL3Profile Profile)
		{
			return true;
		}
	}
}
