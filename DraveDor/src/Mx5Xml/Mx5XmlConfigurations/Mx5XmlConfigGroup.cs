/*
 * Holds a group entry with GROUP, NAME, IMAGE and PREVIEW_IMAGE strings, and compares two entries
 * by their GROUP text. The comparison splits both strings on '-'. Two entries are equal when they
 * have the same number of parts and every part of each one appears among the parts of the other,
 * so the order of the parts does not matter.
 */
using System;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
	public class Mx5XmlConfigGroup
	{
		private string	group;
		private string	name;
		private string	image;
		private string	preview_image;

		public Mx5XmlConfigGroup()
		{
			group				= String.Empty;
			name				= String.Empty;
			image				= String.Empty;
			preview_image		= String.Empty;
		}

		public Mx5XmlConfigGroup(string group)
		{
			this.group			 = group;
			name				 = String.Empty;
			image				 = String.Empty;
			preview_image		 = String.Empty;
		}

		public string GROUP
		{
			get
			{
				return group;
			}
			set
			{
				group = value;
			}
		}

		public string NAME
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string IMAGE
		{
			get
			{
				return image;
			}
			set
			{
				image = value;
			}
		}

		public string PREVIEW_IMAGE
		{
			get
			{
				return preview_image;
			}
			set
			{
				preview_image = value;
			}
		}

		public Boolean Equal(Mx5XmlConfigGroup Group)
		{
			// For example, "A-B" and "B-A" each split into two parts that all find a match, so
			// they are equal. "A-B" and "A-C" differ because "B" finds no match. A null GROUP on
			// either side throws NullReferenceException here.
			string[] thisgroups = group.Split('-');
			string[] groups		= Group.GROUP.Split('-');

			if		( null == thisgroups )
			{
				if	( null == groups )
				{
					return true;
				}

				return false;
			}
			else if ( null == groups )
			{
				if	( null == thisgroups )
				{
					return true;
				}

				return false;
			}

			// Only the counts of parts are compared, not how often each part repeats, so "A-A-B"
			// equals "A-B-B".
			if ( thisgroups.Length != groups.Length )
				return	false;

			foreach ( string sTGroup in thisgroups )
			{
				Boolean match = false;

				foreach ( string sGroup in groups )
				{
					if ( 0 == String.Compare(sTGroup, sGroup) )
					{
						match = true;
						break;
					}
				}

				if ( false == match )
					return false;
			}

			foreach ( string sGroup in groups )
			{
				Boolean match = false;

				foreach ( string sTGroup in thisgroups )
				{
					if ( 0 == String.Compare(sGroup, sTGroup) )
					{
						match = true;
						break;
					}
				}

				if ( false == match )
					return false;
			}

			return true;
		}

		public static Boolean Equal(Mx5XmlConfigGroup Group1, Mx5XmlConfigGroup Group2)
		{
			return Group1.Equal(Group2);
		}
	}
}
