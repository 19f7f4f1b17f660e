/*
 * Loads a whole application image into memory when constructed and lists its profiles from a table
 * of up to 16 32-bit pointers starting at offset 0x180. Each pointer is converted to a file offset
 * by subtracting the address given to the constructor. A profile that starts with two 0xFF bytes
 * ends the list.
 */
using System;
using System.Collections.Generic;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5File
{
	public class Mx5AppFile : Mx5File
	{
		const int app_tab = 0x180;	// + idx*4
		uint app_addr;
		byte[] app;
		List<Mx5BL3Profile> profiles;
		
		public Mx5AppFile(string filename, uint addr) : base(filename)
		{
			app_addr = addr;
			app = GetBytes(0, GetSize());

            profiles = new List<Mx5BL3Profile>();
            GetProfiles();
		}


		public bool update(Mx5BL3Profile profile)
		{

			
			
			return false;
		}


		public List<Mx5BL3Profile> PROFILES
		{
			get{ return profiles;}
		}

		private Mx5BL3Profile GetProfile( int num)
		{
            UInt32 app_off = Mx5UInt32.GetUInt32(app, app_tab + 4 * num);

            // For example, pointer 0x08004200 with addr 0x08004000 gives file offset 0x200.
            int offset = (int)app_off - (int)app_addr;

            if (app[offset] == 0xFF && app[offset + 1] == 0xFF)
            {
                return null;
            }

            // The two id bytes go to Mx5UInt16 with the second byte first, and the TLV starts
            // right after them at offset + 2.
            Mx5UInt16 id = new Mx5UInt16(app[offset + 1], app[offset + 0]);
            Mx5BL3ProfileID profileID = new Mx5BL3ProfileID(id.U16);
            Mx5TLV tlv = new Mx5TLV(app, offset + 2);

			// create 
			Mx5BL3Profile profile = new Mx5BL3Profile(profileID, tlv);

			// and return it
			return profile;
		}

		private void GetProfiles()
		{
			// clear profiles
			profiles.Clear();

			// iterate over potential 16 profiles	
			for (int index = 0; index < 16; index++)
			{
				Mx5BL3Profile p = GetProfile(index);
				if (p == null)
				{
					// no more profiles
					break;
				}

				// add it to our list
				profiles.Add(p);
			}
		}

	}
}
