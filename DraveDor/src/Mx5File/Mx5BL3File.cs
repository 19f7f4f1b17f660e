/*
 * Reads a 20480-byte image, parses its profile table and can write a 256-byte key block back into
 * it at 0x300. A file of any other size leaves bl3 and profiles null, so PROFILES returns null and
 * inject does nothing. Pointers inside the image are absolute addresses based at BL3_ENTRY. The
 * word at 0x2FC points to a table of up to 16 profile pointers, and a pointer to two 0xFF bytes
 * ends the list.
 */
using System;
using System.Collections.Generic;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5File
{
	public class Mx5BL3File : Mx5File
	{
        const Int32 BL3_ENTRY = 0x08000000;
        const Int32 BL3_FILE_SIZE = 20480;

		const int off_dat = 0x200;
		const int off_key = 0x300;
		const int off_tab_entry = 0x2fc;

		byte[] bl3;
		List<Mx5BL3Profile> profiles;
		
		public Mx5BL3File(string filename) : base(filename)
		{        

            // The size must match exactly; this check also keeps later offset reads inside the
            // loaded bytes only as far as the table pointers stay within the image.
            if( GetSize() != BL3_FILE_SIZE )
            {
                this.bl3 = null;
                this.profiles = null;
                return;
            }

			this.bl3 = GetBytes(0, BL3_FILE_SIZE);

        	profiles = new List<Mx5BL3Profile>();
            GetProfiles();
		}

		public void inject( byte[] keys)
		{
			if(bl3 != null)
			{
				// Updates the in-memory copy and the file at the same offset; keys must hold at
				// least 0x100 bytes, while ReplaceBytes writes all of keys.
				Array.Copy(keys, 0, bl3, off_key, 0x100);

				ReplaceBytes(keys, off_key);
			}
		}
		public bool update(Mx5BL3Profile profile)
		{

			
			
			return false;
		}


		public List<Mx5BL3Profile> PROFILES
		{
			get{ return profiles;}
		}

        /// <summary>
        /// Both pointers are rebased by subtracting BL3_ENTRY; for example, an entry word of
        /// 0x08000400 gives table offset 0x400, and entry num is then read at 0x400 + 4 * num.
        /// </summary>
        private Mx5BL3Profile GetProfile(int num)
        {
            // get pointer to BL3 entry
            UInt32 entry_off = Mx5UInt32.GetUInt32(bl3, off_tab_entry);

            // get file offset to profile entry
            int entry_file_offset = (int)entry_off - BL3_ENTRY;

            // get pointer to profile by index
            UInt32 app_off = Mx5UInt32.GetUInt32(bl3, entry_file_offset + 4 * num);

            // get file offset of profile by index
            int file_offset = (int)app_off - BL3_ENTRY;

            // check if we got end of list
            if (bl3[file_offset] == 0xFF && bl3[file_offset + 1] == 0xFF)
            {
                return null;
            }

            // get profile id
            Mx5UInt16 id = new Mx5UInt16(bl3[file_offset + 1], bl3[file_offset + 0]);
            Mx5BL3ProfileID profileID = new Mx5BL3ProfileID(id.U16);

            // get profile tlv
            Mx5TLV tlv = new Mx5TLV(bl3, file_offset + 2);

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
