/*
 * Profile definition whose Validate accepts any profile without examining it.
 */
using System;

using DraveDor.Mx5Profile;
using DraveDor.Mx5Define;

namespace	DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
	public class Mx5XmlProfileFn : Mx5XmlProfile
	{
		// PUBLIC METHODS
		public override Boolean Validate(Mx5BL3Profile Profile)
		{
			return true;
		}
	}
}
