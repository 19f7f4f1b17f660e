/*
 * The two definition types that check a profile's byte length and read it as 32-bit words in the
 * machine's byte order. A single word needs a save and a reboot; a list needs only a save.
 */
using System;
using System.Text;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;

namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
    public class Mx5XmlProfileVidPid : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            if (Profile.VAL.V.Length != 4) { return false; }            
            return true;
        }

        public override int UPDATERESULT { get { return Mx5XmlProfile.UpdateResultSaveReboot; } }

        public static UInt32 GetVidPid(Mx5BL3Profile Profile) { return BitConverter.ToUInt32(Profile.VAL.V, 0); }
        /// <summary>
        /// Writes nothing unless the payload is exactly four bytes, so it never resizes the array.
        /// </summary>
        public static void SetVidPid(ref Mx5BL3Profile Profile, UInt32 VidPid)
        {
            if (Profile.VAL.V.Length == 4)
            {
                Array.Copy(BitConverter.GetBytes(VidPid), Profile.VAL.V, 4);                
            }
        }
    }//class Mx5XmlProfileVidPid

    public class Mx5XmlProfileVidPidList : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            // An empty payload passes.
            if (Profile.VAL.V.Length % 4 != 0) { return false; }
            return true;
        }

        public UInt32[] GetVidPidList(Mx5BL3Profile Profile)
        {
            // The count comes from VAL.L, not V.Length: with L = 8 it reads words at offsets 0 and
            // 4, and any remainder below 4 is dropped.
            UInt32[] T = new UInt32[Profile.VAL.L/4];
            for (int i = 0; i < T.Length; i++) { T[i] = BitConverter.ToUInt32(Profile.VAL.V, i*4); }
            return T;
        }

        public override int UPDATERESULT { get { return Mx5XmlProfile.UpdateResultSave; } }
    }//class Mx5XmlProfileVidPidList

}//namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
