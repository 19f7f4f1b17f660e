/*
 * Handles a profile whose value is one 4-byte unsigned number. Validate requires exactly 4 bytes.
 * GetVidPid and SetVidPid convert the value with BitConverter in machine byte order, and SetVidPid
 * ignores values of any other length. UPDATERESULT reports UpdateResultSaveReboot.
 */
using System;
using DraveDor.Mx5Profile;


namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
	public class Mx5XmlProfileVidPid : Mx5XmlProfile
	{
		public override bool Validate(Mx5BL3Profile Profile)
		{
			if ( 4 != Profile.VAL.V.Length ) // UINT32
				return false;

			return true;
		}

		public override int UPDATERESULT
		{
			get
			{ 
				return UpdateResultSaveReboot;
			}
		}

		public static uint GetVidPid(Mx5BL3Profile Profile)
		{ 
			return BitConverter.ToUInt32(Profile.VAL.V, 0);
		}

		public static void SetVidPid(ref Mx5BL3Profile Profile, uint VidPid)
		{ 
			if ( 4 == Profile.VAL.V.Length )
				Array.Copy(BitConverter.GetBytes(VidPid), Profile.VAL.V, 4);
		}
	}
}
