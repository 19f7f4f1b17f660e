/*
 * Maps a numeric profile id to a new instance of the matching profile definition class, and can
 * attach an existing field dictionary to it. The switch compares the id with constants from
 * Mx5BL3Profile cast to ushort. Several ids share one class; for example, the three ids on the 2D
 * CONFIG lines all yield Mx5XmlProfile2dConfig. Ids without a case yield Mx5XmlProfileUnknown.
 * Every call builds a fresh object, so callers never share an instance.
 */
using System.Collections.Generic;

using DraveDor.Mx5Profile;

namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
	public class Mx5XmlProfileFactory
	{
		// PUBLIC METHODS
		static public Mx5XmlProfile GetXmlProfile(ushort Id)
		{
			// C# rejects two case labels with the same constant, so every id here must be
			// distinct. A new profile type also needs its own case here, or its id quietly falls
			// through to the default.
			switch ( Id )
			{
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileThemeIndex				: return new Mx5XmlProfileTheme					(); // Theme Index
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileHwid					: return new Mx5XmlProfileHwid					(); // Hardware Id
				case (ushort)Mx5BL3Profile.Mx5BL3ProfilePoshUid					: return new Mx5XmlProfilePoshUid				(); // Posh UID
				// Both ids of each shared pair give the same class, so the object alone does not
				// show which id produced it; its ID comes from its dictionary.
				case (ushort)Mx5BL3Profile.Mx5BL3ProfilePWATch_EmbworksUid		: return new Mx5XmlProfilePoshUid				(); // Posh UID
				case (ushort)Mx5BL3Profile.Mx5BL3ProfilePoshName				: return new Mx5XmlProfilePoshName				(); // Posh Name
				case (ushort)Mx5BL3Profile.Mx5BL3ProfilePWATch_EmbworksName		: return new Mx5XmlProfilePoshName				(); // Posh Name
				case (ushort)Mx5BL3Profile.Mx5BL3ProfilePoshText				: return new Mx5XmlProfilePoshText				(); // Posh Text
				case (ushort)Mx5BL3Profile.Mx5BL3ProfilePWATch_EmbworksText		: return new Mx5XmlProfilePoshText				(); // Posh Text

				case (ushort)Mx5BL3Profile.Mx5BL3ProfileCrc32					: return new Mx5XmlProfileCrc32					(); // CRC32
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileJump					: return new Mx5XmlProfileJump					(); // JUMP
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileVidPidList				: return new Mx5XmlProfileVidPidList			(); // VIDPID List
				case (ushort)Mx5BL3Profile.Mx5BL3ProfilePWATch_DownloadVidPidList: return new Mx5XmlProfileVidPidList			(); // VIDPID List
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileVidPid					: return new Mx5XmlProfileVidPid				(); // VIDPID
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileFn						: return new Mx5XmlProfileFn					(); // Function Config.
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileIf						: return new Mx5XmlProfileIf					(); // Interface Config.
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileCn						: return new Mx5XmlProfileCn					(); // Channel Config.
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileGpio					: return new Mx5XmlProfileGPIO					(); // GPIO
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileAscii					: return new Mx5XmlProfileAscii					(); // ASCII
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileMsrReadControl			: return new Mx5XmlProfileMsrReadControl		(); // MSR
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileMsrDumpControl			: return new Mx5XmlProfileMsrDumpControl		(); // MSR
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileMsrFormat				: return new Mx5XmlProfileMsrFormat				(); // MSR
				case (ushort)Mx5BL3Profile.Mx5BL3Profile14443AUidID				: return new Mx5XmlProfileRfidUidID				(); // RFID 14443A UID
				case (ushort)Mx5BL3Profile.Mx5BL3Profile14443AUidOP				: return new Mx5XmlProfileRfidUidOP				(); // RFID 14443A UID
				case (ushort)Mx5BL3Profile.Mx5BL3Profile14443ACalibration		: return new Mx5XmlProfileRfidCali				(); // RFID 14443A Calibration
				case (ushort)Mx5BL3Profile.Mx5BL3Profile14443AUidReadControl	: return new Mx5XmlProfileRfidUidReadControl	(); // RFID 14443A UID
				case (ushort)Mx5BL3Profile.Mx5BL3Profile14443AUidFormat			: return new Mx5XmlProfileRfidUidFormat			(); // RFID 14443A UID
				case (ushort)Mx5BL3Profile.Mx5BL3Profile2d1DDecoder				: return new Mx5XmlProfile2dConfig				(); // 2D CONFIG
				case (ushort)Mx5BL3Profile.Mx5BL3Profile2dUpcEValueConfig		: return new Mx5XmlProfile2dConfig				(); // 2D CONFIG
				case (ushort)Mx5BL3Profile.Mx5BL3Profile2dGenericSymbology		: return new Mx5XmlProfile2dConfig				(); // 2D CONFIG
				case (ushort)Mx5BL3Profile.Mx5BL3Profile2dDaylightControl		: return new Mx5XmlProfile2dDaylightControl		(); // 2D DAYLIGHT
				case (ushort)Mx5BL3Profile.Mx5BL3Profile2dMultiBarcode			: return new Mx5XmlProfile2dConfigChain			(); // 2D Multi_Barcode
				case (ushort)Mx5BL3Profile.Mx5BL3Profile2dLTS_Multi_Barcode_Opt	: return new Mx5XmlProfile2dConfigChain			(); // 2D Multi_Barcode OPTION
				case (ushort)Mx5BL3Profile.Mx5BL3Profile2dFormat				: return new Mx5XmlProfile2dFormat				(); // 2D Data Formatter
				// The theme table id is listed explicitly but gives the same result as the
				// default.
				case (ushort)Mx5BL3Profile.Mx5BL3ProfileThemeTable				: return new Mx5XmlProfileUnknown				(); // Theme Table
				default															: return new Mx5XmlProfileUnknown				();
			}
		}

		static public Mx5XmlProfile GetXmlProfile(ushort Id, Dictionary<string, string> XmlDef)
		{
			// Used alone, the one-argument overload leaves an empty dictionary, so the new
			// profile's ID reads MX5PROFILE_ID_NOT_AVAILABLE.
			Mx5XmlProfile Profile = GetXmlProfile(Id);
			// The dictionary is attached by reference, so later changes to XmlDef show through the
			// profile's Get and ID; a null XmlDef makes Get return null.
			Profile.XMLDEF = XmlDef;
			return Profile;
		}
	}
}
