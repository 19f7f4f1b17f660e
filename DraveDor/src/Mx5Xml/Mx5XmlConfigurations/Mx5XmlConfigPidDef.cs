/*
 * Describes a device pid and its channels as plain data. Mx5XmlConfigPidDefChannelDesc is an
 * immutable pair of version and description strings, set only by its constructor.
 * Mx5XmlConfigPidDefChannel holds a channel's interface name, number and type, and declares three
 * type constants: HID, VRS and CCID. TYPE does not check its value against these constants.
 * Mx5XmlConfigPidDef groups a pid, a name, old version and old hwid strings, a matching-pids
 * string, a list of channels and a list of channel descriptions.
 */
using System;
using System.Collections.Generic;


namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
	public class Mx5XmlConfigPidDefChannelDesc
	{
		private string		ver;
		private string		desc;

		// CONSTRUCTOR
		public Mx5XmlConfigPidDefChannelDesc(string ver, string desc)
		{
			this.ver						= ver;
			this.desc						= desc;
		}

		// PROPERTIES AND FIELDS
		public string VER
		{ 
			get
			{
				return ver;
			}
		}

		public string DESC
		{ 
			get
			{
				return desc;
			}
		}
	}

	public class Mx5XmlConfigPidDefChannel
	{
		public const string CHANNEL_TYPE_HID			= "HID";
		public const string CHANNEL_TYPE_VRS			= "VRS";
		public const string CHANNEL_TYPE_CCID			= "CCID";

		private string		Name;
		private string		Nbr;
		private string		Type;


		// CONSTRUCTOR
		public Mx5XmlConfigPidDefChannel()
		{
			Name						= String.Empty;
			Nbr							= String.Empty;
			Type						= String.Empty;
		}

		// PROPERTIES AND FIELDS
		public string INTERFACE
		{ 
			get
			{
				return Name;
			}
			set
			{
				Name = value;
			}
		}

		public string NUMBER
		{ 
			get
			{
				return Nbr;
			}
			set
			{
				Nbr = value;
			}
		}

		public string TYPE
		{ 
			get
			{
				return Type;
			}
			set
			{
				Type = value;
			}
		}
	}

	public class Mx5XmlConfigPidDef
	{		
		// DATA
		private string										Pid;
		private	List<Mx5XmlConfigPidDefChannel>				Channels;
		private List<Mx5XmlConfigPidDefChannelDesc>			ChannelDescs;
		private string										Name;
		private string										OldVersion;
		private string										OldHwid;
		private string										MatchingPids;


		// CONSTRUCTOR
		public Mx5XmlConfigPidDef()
		{
			Pid							= String.Empty;
			Name						= String.Empty;
			// Both lists start as null rather than empty, so callers must check CHANNELS and
			// CHANNELDESCS for null before iterating or adding. The getters return the list
			// itself, so any change made through it changes this object.
			Channels					= null;
			ChannelDescs				= null;
			OldVersion					= String.Empty;
			OldHwid						= String.Empty;
			MatchingPids				= String.Empty;
		}

		// PROPERTIES AND FIELDS
		public string PID
		{ 
			get
			{
				return Pid;
			}
			set
			{
				Pid = value;
			}
		}
		public string NAME
		{ 
			get
			{
				return Name;
			}
			set
			{
				Name = value;
			}
		}
		public List<Mx5XmlConfigPidDefChannel> CHANNELS
		{ 
			get
			{
				return Channels;
			}
			set
			{
				Channels = value;
			}
		}
		public List<Mx5XmlConfigPidDefChannelDesc> CHANNELDESCS
		{ 
			get
			{
				return ChannelDescs;
			}
			set
			{
				ChannelDescs = value;
			}
		}
		public string OLD_VERSION
		{ 
			get
			{
				return OldVersion;
			}
			set
			{
				OldVersion = value;
			}
		}
		public string OLD_HWID
		{ 
			get
			{
				return OldHwid;
			}
			set
			{
				OldHwid = value;
			}
		}
		public string MATCHING_PIDS
		{ 
			get
			{
				return MatchingPids;
			}
			set
			{
				MatchingPids = value;
			}
		}
	}
}
