/*
 * Handles a profile value holding a list of 4-byte unsigned numbers. Validate requires a length
 * divisible by 4. GetVidPidList reads L/4 numbers, rounded down, so an L of 12 gives 3 entries.
 * UPDATERESULT reports UpdateResultSave.
 */
using System;
using DraveDor.Mx5Profile;


namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
	public class Mx5XmlProfileVidPidList : Mx5XmlProfile
	{
		public override bool Validate(Mx5BL3Profile Profile)
		{
			if ( 0 != (Profile.VAL.V.Length % 4) ) // UINT32 for each element
				return false;

			return true;
		}

		public uint[] GetVidPidList(Mx5BL3Profile Profile)
		{ 
			uint[] VidPidList = new uint[Profile.VAL.L / 4];

			for ( int i=0; i<VidPidList.Length; i++ )
				VidPidList[i] = BitConverter.ToUInt32(Profile.VAL.V, i*4);

			return VidPidList;
		}
		
		public override int UPDATERESULT
		{
			get
			{ 
				return UpdateResultSave;
			}
		}
	}
}
