/*
 * Base for one profile definition read from XML. Its fields are stored as name-to-text pairs in a
 * dictionary, keyed by the string constants declared here. Subclasses supply Validate and may
 * override the update result and access mode. Add swallows the exceptions for a duplicate or null
 * key, so the first value stored for a key is kept. Get scans the pairs using String.Compare and
 * returns null when the key, the dictionary or the entry is missing. ID parses the ProfileID entry
 * as hexadecimal, or returns MX5PROFILE_ID_NOT_AVAILABLE when the entry is absent.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
	public abstract class Mx5XmlProfile
	{
		public const int AccessControlReadOnly		= 0;
		public const int AccessControlReadWrite		= 1;
		public const int AccessControlNotAllow		= 2;
		public const int UpdateResultNone		= 0;
		public const int UpdateResultSave		= 1;
		public const int UpdateResultSaveNotify		= 2;
		public const int UpdateResultReboot		= 3;
		public const int UpdateResultSaveReboot		= 4;
		public const int UpdateResultCrash		= -1;
		public const string Name			= "Name";
		public const string Text			= "Text";
		public const string Description			= "Description";
		public const string ProfileID			= "ProfileID";
		public const string GroupID			= "GroupID";
		public const string ValueType			= "ValueType";
		public const string Value			= "Value";
		public const string DefaultValue		= "DefaultValue";
		public const string ExtensionProfile		= "ExtensionProfile";
		public const string AccessMode			= "AccessMode";
		public const string Storage			= "Storage";
		public const string Update			= "Update";
		public const string AfterUpdate			= "AfterUpdate";
		public const string Exception			= "Exception";
		public const string Reader			= "Reader";
		public const string Channel			= "Channel";
		public const string OnUpdate			= "OnUpdate";
		public const string OnError			= "OnError";

		public const ushort MX5PROFILE_ID_UNKNOWN	= 0xFFFE;
		public const ushort MX5PROFILE_ID_NOT_AVAILABLE	= 0xFFFF;

		private Dictionary<string, string>	XmlDef;

		public abstract Boolean Validate(Mx5BL3Profile Profile);

		// CONSTRUCTOR
		public Mx5XmlProfile()
		{
			XmlDef		= new Dictionary<string,string>();
		}

		// PUBLIC METHODS

		public void Add(string key, string val)
		{
			try
			{
				XmlDef.Add(key, val);
			}
			catch
			{
			}
		}

		public string Get(string key)
		{
			if ( null == key )
				return null;

			if ( null == XmlDef )
				return null;

			foreach ( KeyValuePair<string, string> pair in XmlDef )
				if ( 0 == String.Compare(pair.Key, key) )
					return pair.Value;

			return null;
		}

		// PUBLIC PROPERTIES

		public ushort ID
		{
			get
			{
				string profileid = Get(ProfileID);

				if ( null == profileid )
					return MX5PROFILE_ID_NOT_AVAILABLE;

				// For example, "1A" gives 26. A value above FFFF throws OverflowException and a
				// non-hex value throws FormatException; both leave this getter.
				return Convert.ToUInt16(profileid, 16);
			}
		}

		public Dictionary<string, string> XMLDEF
		{
			get
			{
				return XmlDef;
			}
			set
			{
				// The setter may store null; after that, Get returns null for every key and Add's
				// exception is swallowed.
				XmlDef = value;
			}
		}

		public virtual int UPDATERESULT
		{
			get
			{
				return UpdateResultNone;
			}
		}

		public virtual int ACCESSMODE
		{
			get
			{
				return AccessControlReadOnly;
			}
		}
	}
}
