/*
 * Static entry points that take the host from finding HID devices to talking to them. GetDevices
 * and GetDevice scan for devices, and OpenPosh opens a Posh handle; when matching by serial number
 * it opens each device in turn and closes the ones that don't match. TieMaster binds that handle
 * to a started USB comm channel wrapped in an Mx5Bl3Master, and every later device call goes
 * through that master. The expected order is OpenPosh, TieMaster, the device calls, then
 * UntieMaster and ClosePosh. Profile calls read, write and remove system and application profiles,
 * join them into flat byte files and split those files back apart. Flash calls wrap the master in
 * a new Mx5Bl3FmdDl each time and read their results from Master.RESPONSE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mx5Cpp;
using DraveDor.Mx5Bl3;
using DraveDor.Mx5Security;
using DraveDor.Mx5Comm;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Protocol;
using DraveDor.Mx5Xml;

namespace DraveDor
{
    /// <summary>
    /// Holds no state of its own: every member is static, and all device state lives in the Posh
    /// and Mx5Bl3Master objects the caller passes in and must keep.
    /// </summary>
    public class DraveDorApi
    {
        //==========================================
        // USB		
        //==========================================
        // USB AREA
        public static List<Mx5UsbDevice> GetDevices()
        {
            // A new Mx5Usb per call, so every call rescans the bus; the list returned is that
            // instance's DEVICES after filtering by the vendor id and the two product ids given.
            Mx5Usb usb = new Mx5Usb();

            if (usb.GetAllUsbHidDevices(0x0980, new int[] { 0x91FE, 0x91FD }) > 0)
            {
                return usb.DEVICES;
            }

            // Nothing matched gives null, not an empty list; IsAlive and both serial-number
            // OpenPosh overloads test for null before iterating.
            return null;
        }

        // USB AREA
        public static Mx5UsbDevice GetDevice(string Id)
        {
            Mx5Usb usb = new Mx5Usb();

            // Only the vendor id is passed, so unlike GetDevices no product ids filter this scan
            // before the lookup by Id runs on the same instance.
            if (usb.GetAllUsbHidDevices(0x0980) > 0)
            {
                return usb.GetDevice(Id);
            }

            return null;
        }

        // USB AREA
        public static bool IsAlive(Mx5UsbDevice Device)
        {
            // Liveness is judged by rescanning and comparing RegId, not by sending anything to the
            // device; Device must be non-null because its RegId is read for each entry.
            List<Mx5UsbDevice> deviceList = GetDevices();

            if (deviceList != null)
            {
                foreach (Mx5UsbDevice Iterator in deviceList)
                {
                    if (Iterator.RegId == Device.RegId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // USB AREA
        public static Mx5UsbPosh OpenPosh(string SerialNumber)
        {
            List<Mx5UsbDevice> deviceList = GetDevices();

            if (deviceList != null)
            {
                foreach (Mx5UsbDevice Iterator in deviceList)
                {
                    // Each candidate is opened just to read its serial number; OpenPosh(Device)
                    // gives null for a device whose Posh is already open, so devices held open
                    // elsewhere are passed over rather than matched.
                    var Posh = OpenPosh(Iterator);
                    if (Posh != null)
                    {
                        // The third argument true makes the comparison case-insensitive; handles
                        // that don't match are closed at once, so only the returned Posh stays
                        // open.
                        if (String.Compare(Posh.SerialNumber, SerialNumber, true) == 0)
                        {
                            return Posh;
                        }
                        else
                        {
                            ClosePosh(Posh);
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Same search as OpenPosh(string), but it also hands back the matching device entry so the
        /// caller can later pass it to IsAlive; Device is set to null whenever the result is null.
        /// </summary>
        public static Mx5UsbPosh OpenPosh(string SerialNumber, out Mx5UsbDevice Device)
        {
            List<Mx5UsbDevice> deviceList = GetDevices();

            if (deviceList != null)
            {
                foreach (Mx5UsbDevice Iterator in deviceList)
                {
                    var Posh = OpenPosh(Iterator);

                    if (Posh != null)
                    {
                        if (String.Compare(Posh.SerialNumber, SerialNumber, true) == 0)
                        {
                            Device = Iterator;
                            return Posh;
                        }
                        else
                        {
                            ClosePosh(Posh);
                        }
                    }
                }
            }

            Device = null;
            return null;
        }

        // USB AREA
        public static Mx5UsbPosh OpenPosh(Mx5UsbDevice Device)
        {
            // A Posh that is already open gives null rather than a second handle, and this is what
            // makes the serial-number search skip busy devices.
            if (Device.GetPosh().IsOpen == true) { return null; }

            var Posh = Mx5Usb.PoshOpen(Device);
            if (Posh != null)
            {
                // The handle from PoshOpen still has to be opened; ClosePosh undoes these two
                // steps in reverse order.
                Posh.Open();
                return Posh;
            }

            return null;

        }

        // PROTOCOL AREA
        public static Mx5Bl3Master TieMaster(Mx5UsbPosh Posh)
        {
            // The channel is bound to the Posh and started before the master is built on it;
            // UntieMaster stops this same channel through Master.MX5COMM, and the Posh still needs
            // ClosePosh afterwards.
            Mx5Comm.Mx5Comm comm = new Mx5Comm.Mx5Comm(eMX5COMM.MX5COMM_USB);
            comm.Bind(Posh);
            comm.Start();

            Mx5Bl3Master master = new Mx5Bl3Master(comm);

            return master;

        }

        // PROTOCOL AREA
        public static void UntieMaster(Mx5Bl3Master Master)
        {
            Master.MX5COMM.Stop();
        }



        // USB AREA
        public static void ClosePosh(Mx5UsbPosh Posh)
        {
            // Close the handle first, then release it from Mx5Usb, the reverse of the open
            // sequence in OpenPosh.
            Posh.Close();
            Mx5Usb.PoshClose(Posh);
        }

        // PROTOCOL AREA
        public static void Jmp2App(Mx5Bl3Master Master)
        {

            // A null master makes this call and the LED and beep calls below do nothing, so they
            // can run without a device attached.
            if (Master != null)
            {
                Master.User(0x00);
            }
        }

        public static void Led01(Mx5Bl3Master Master, bool oo)
        {
            if (Master != null)
            {
                Mx5LedBeep ledbeep;
                // Both timers are 100 and Count is 0; only StopState changes, 1 when oo is true
                // and 0 when it is false.
                if (oo) { ledbeep = new Mx5LedBeep( 100, 100, 0, 1); }
                else { ledbeep = new Mx5LedBeep( 100, 100, 0, 0); }

                // User command 0x01 carries a one-byte selector and the 16-byte parameter block;
                // the LED calls use selector 0x01 and the beep calls use 0x00.
                Master.User(0x01, new byte[]{0x01}, ledbeep.BYTES);
            }
        }
        /// <summary>
        /// Four 32-bit settings that are packed into the 16-byte parameter block of user command
        /// 0x01.
        /// </summary>
        public struct Mx5LedBeep
        {
            public UInt32 OnTmr;	// SET ON TIMER
            public UInt32 OffTmr;	// SET OFF TIMER
            public UInt32 Count;	// SET NUMBER OF ON/OFF
            public UInt32 StopState;// SET STOP LED ON/OFF/NOCHANGE
            public Mx5LedBeep(UInt32 OnTmr, UInt32 OffTmr, UInt32 Count, UInt32 StopState)
            {
                this.OnTmr = OnTmr;
                this.OffTmr = OffTmr;
                this.Count = Count;
                this.StopState = StopState;
            }
            public Byte[] BYTES
            {
                get
                {
                    // Layout is OnTmr at bytes 0-3, OffTmr at 4-7, Count at 8-11 and StopState at
                    // 12-15, each in BitConverter's host byte order; on a little-endian host OnTmr
                    // 100 becomes 64 00 00 00.
                    Byte[] bytes = new Byte[16];
                    Array.Copy(BitConverter.GetBytes(OnTmr), 0, bytes, 0, 4);
                    Array.Copy(BitConverter.GetBytes(OffTmr), 0, bytes, 4, 4);
                    Array.Copy(BitConverter.GetBytes(Count), 0, bytes, 8, 4);
                    Array.Copy(BitConverter.GetBytes(StopState), 0, bytes, 12, 4);
                    return bytes;
                }
            }

        }
        /// <summary>
        /// Same command as Led01, but the caller chooses both timers, the count and the stop state.
        /// </summary>
        public static void Led(Mx5Bl3Master Master, UInt32 On, UInt32 Off, UInt32 Count, UInt32 Stop)
        {
            if (Master != null)
            {
                Master.User(0x01, new byte[]{0x01}, new Mx5LedBeep( On, Off, Count, Stop).BYTES);
            }
        }
        public static void Beep01(Mx5Bl3Master Master, bool oo)
        {

            if (Master != null)
            {
                Mx5LedBeep ledbeep;
                if (oo) { ledbeep = new Mx5LedBeep( 100, 100, 0, 1); }
                else { ledbeep = new Mx5LedBeep( 100, 100, 0, 0); }

                Master.User(0x01, new byte[] {0x00}, ledbeep.BYTES);
            }
        }

        /// <summary>
        /// Beep counterpart of Led, using selector 0x00 with caller-chosen settings.
        /// </summary>
        public static void Beep(Mx5Bl3Master Master, UInt32 On, UInt32 Off, UInt32 Count, UInt32 Stop)
        {
            if (Master != null)
            {
                Master.User(0x01, new byte[] {0x00}, new Mx5LedBeep( On, Off, Count, Stop).BYTES);
            }
        }
        public static void FlashLED(Mx5Bl3Master Master, bool oo)
        {
            if (Master != null)
            {
                Mx5LedBeep ledbeep;

                // Both timers are 300 here; oo true sends Count 0 with StopState 0, and oo false
                // sends Count 1 with StopState 1.
                if (oo) { ledbeep = new Mx5LedBeep(300, 300, 0, 0); }
                else { ledbeep = new Mx5LedBeep(300, 300, 1, 1); }

                Master.User(0x01, new byte[]{0x01} , ledbeep.BYTES);
            }
        }

        public static void FlashLED(Mx5Bl3Master Master, bool oo, bool oo2)
        {
            if (Master != null)
            {
                Mx5LedBeep ledbeep;

                // oo2 only matters when oo is false, where it sets StopState to 1 when true and 0
                // when false; when oo is true the same block is sent either way.
                if (oo2)
                {

                    if (oo) { ledbeep = new Mx5LedBeep(300, 300, 0, 0); }
                    else { ledbeep = new Mx5LedBeep(300, 300, 1, 1); }
                }
                else
                {
                    if (oo) { ledbeep = new Mx5LedBeep(300, 300, 0, 0); }
                    else { ledbeep = new Mx5LedBeep(300, 300, 1, 0); }
                }

                Master.User(0x01, new byte[] {0x01}, ledbeep.BYTES);
            }
        }

        public static byte[] AdmGetHwId(Mx5Bl3Master Master)
        {
            if (Master != null)
            {
                // Admin code 0x00 with a one-byte 0x00 payload. The first three response bytes are
                // a header, so a response of three bytes or fewer gives null.
                if (Master.Admin(0x00, new byte[] {0x00}, null) && Master.RESPONSE.Length > 2)
                {
					// A response longer than five bytes returns everything after the header; for
					// example, a 17-byte response gives a 14-byte id.
					if (Master.RESPONSE.Length > 5)
					{
						// copy ADM response data sans head
	                    byte[] hwId = new byte[Master.RESPONSE.Length - 3];
		                Array.Copy(Master.RESPONSE, 3, hwId, 0, hwId.Length);
						return hwId;                    
					}
					else
					{
						// A short response builds a 14-byte id instead. The two data bytes go to
						// positions 0 and 1 only when exactly five bytes came back, so a four-byte
						// response leaves them zero. Fixed bytes fill positions 2-5 and the rest
						// stay zero.
						byte[] hwId = new byte[14];
						if (Master.RESPONSE.Length == 5)
						{
		                    hwId[0] = Master.RESPONSE[3];
	    	                hwId[1] = Master.RESPONSE[4];
						}
	                    hwId[2] = 0x31;
	                    hwId[3] = 0x38;
	                    hwId[4] = 0x30;
	                    hwId[5] = 0x30;
                    	return hwId;
					}
                }
            }

            return null;
        }

        public static bool AdmEraseAll(Mx5Bl3Master Master)
        {
            if (Master != null)
            {
                // This uses the same admin code as AdmGetHwId but calls the overload without
                // payload and result arrays; the result is Admin's own success flag.
                return Master.Admin(0x00);
            }

            return false;

        }

        public static bool RemoveAllSysProfiles(Mx5Bl3Master Master)
        {

            if (Master != null)
            {
                return Master.RemoveProfile(
                    (byte)MX5_PROFILETYPE.E_PROFILETYPE_SYS,
                    (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYALL,
                    0);
            }

            return false;
        }

        public static bool RemoveAllAppProfiles(Mx5Bl3Master Master)
        {

            if (Master != null)
            {
                return Master.RemoveProfile(
                    (byte)MX5_PROFILETYPE.E_PROFILETYPE_APP,
                    (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYALL,
                    0);
            }

            return false;
        }

        /// <summary>
        /// Builds a flat system-profile file from every system profile read by index, followed by
        /// one more profile read by id E_SP_ID_ADM_USER_PASSWORD. If that by-id read fails, the
        /// whole result is null even when indexed profiles exist; if only the indexed reads give
        /// nothing, that one profile is returned alone.
        /// </summary>
        public static byte[] GetSysProfileFile(Mx5Bl3Master Master)
        {
            // SYSTEM PROFILE
            Mx5BL3Profile SysProfile = GetSysProfile(
                Master,
                (ushort)MX5_SP_ID.E_SP_ID_ADM_USER_PASSWORD);

            if (SysProfile != null)
            {
                // SYS PROFILES
                byte[] file = GetProfileFile(Master,
                    (byte)MX5_PROFILETYPE.E_PROFILETYPE_SYS);

                if (file != null)
                {
                    // SYS PROFILES + SYSTEM PROFILE
                    byte[] buffer = new byte[file.Length + SysProfile.GetBytes().Length];
                    // The indexed profiles come first and the extra profile is appended; for
                    // example, 40 bytes of indexed profiles plus a 12-byte extra give a 52-byte
                    // buffer with the extra at offset 40.
                    Array.Copy(file, buffer, file.Length);
                    Array.Copy(SysProfile.GetBytes(), 0, buffer, file.Length, SysProfile.GetBytes().Length);
                    return buffer;

                }
                else
                {
                    // SYSTEM PROFILE
                    return SysProfile.GetBytes();
                }
            }

            return null;

        }

        public static byte[] GetAppProfileFile(Mx5Bl3Master Master)
        {

            // APP PROFILES
            return GetProfileFile(Master,
                (byte)MX5_PROFILETYPE.E_PROFILETYPE_APP);

        }

        public static List<Mx5BL3Profile> GetSysProfiles(Mx5Bl3Master Master)
        {
            // GetProfiles returns null for a null file, so a failed device read yields null rather
            // than an empty list.
            return GetProfiles(GetSysProfileFile(Master));
        }

        public static List<Mx5BL3Profile> GetAppProfiles(Mx5Bl3Master Master)
        {
            return GetProfiles(GetAppProfileFile(Master));
        }

        public static Mx5BL3Profile GetSysProfile(Mx5Bl3Master Master, UInt16 Id)
        {
            Mx5BL3Profile profile = null;

            // Id is passed by ref because ReadProfile uses the same slot for ids, indexes and
            // counts; unlike most calls here, Master must be non-null.
            if (Master.ReadProfile(
                (byte)MX5_PROFILETYPE.E_PROFILETYPE_SYS,
                (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYID,
                ref Id, out profile))
            {
                return profile;
            }

            return null;
        }


        public static Mx5BL3Profile GetAppProfile(Mx5Bl3Master Master, UInt16 Id)
        {
            Mx5BL3Profile profile = null;

            if (Master.ReadProfile(
                (byte)MX5_PROFILETYPE.E_PROFILETYPE_APP,
                (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYID,
                ref Id, out profile))
            {
                return profile;
            }

            return null;
        }

        public static bool SetSysProfile(Mx5Bl3Master Master, Mx5BL3Profile Profile)
        {

            if (Master != null)
            {
                // Write, then read back by ID and compare byte for byte; the result is true only
                // when the device returns exactly what was written.
                if (Master.WriteProfile((byte)MX5_PROFILETYPE.E_PROFILETYPE_SYS, Profile))
                {
                    Mx5BL3Profile profile = GetSysProfile(Master, Profile.ID);

                    // compare the written profile to confirm
                    if (profile != null && Profile.GetBytes().SequenceEqual<byte>(profile.GetBytes()))
                    {
                        return true;
                    }

                }
            }

            return false;

        }

        public static bool SetAppProfile(Mx5Bl3Master Master, Mx5BL3Profile Profile)
        {

            if (Master != null)
            {
                if (Master.WriteProfile((byte)MX5_PROFILETYPE.E_PROFILETYPE_APP, Profile))
                {
                    // Same write-then-verify as SetSysProfile, applied to the application profile
                    // area.
                    byte[] profile_up = Profile.GetBytes();

                    Mx5BL3Profile Profile_dn = GetAppProfile(Master, Profile.ID);
                    if (Profile_dn == null)
                    {
                        return false;
                    }
                    byte[] profile_dn = Profile_dn.GetBytes();

                    if (profile_up.SequenceEqual<byte>(profile_dn))
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        public static bool DelSysProfile(Mx5Bl3Master Master, UInt16 Id)
        {
            if (Master != null)
            {
                return Master.RemoveProfile(
                    (byte)MX5_PROFILETYPE.E_PROFILETYPE_SYS,
                    (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYID,
                    Id);
            }

            return false;
        }

        public static bool DelAppProfile(Mx5Bl3Master Master, UInt16 Id)
        {
            if (Master != null)
            {
                return Master.RemoveProfile(
                    (byte)MX5_PROFILETYPE.E_PROFILETYPE_APP,
                    (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYID,
                    Id);
            }

            return false;
        }


        /// <summary>
        /// Syncs the device's system profiles to Profiles in two passes. The first deletes any
        /// device profile whose ID is not in the list; the second writes each listed profile that
        /// is missing or whose bytes differ. The first failed read, delete or write returns false
        /// and leaves earlier changes in place; a null list does nothing and returns true.
        /// </summary>
        public static bool UpdSysProfiles(Mx5Bl3Master Master, List<Mx5BL3Profile> Profiles)
        {

            if (Profiles != null)
            {
                // ERASE OLD ENTRIES
                UInt16 wcnt = 0;
                Mx5BL3Profile profile = null;

                // NUMBEROF puts the profile count into wcnt; a count of 3, for example, drives
                // index reads 0, 1 and 2.
                if (Master.ReadProfile(
                    (byte)MX5_PROFILETYPE.E_PROFILETYPE_SYS,
                    (byte)MX5_PROFILEKEY.E_PROFILEKEY_NUMBEROF,
                    ref wcnt, out profile))
                {
                    for (UInt16 i = 0; i < wcnt; i++)
                    {

                        if (Master.ReadProfile(
                            (byte)MX5_PROFILETYPE.E_PROFILETYPE_SYS,
                            (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYINDEX,
                            ref i, out profile))
                        {
                            // find if in our list
                            bool found = false;
                            // Profiles are matched by ID only here; differences in content are
                            // handled by the second pass.
                            foreach (Mx5BL3Profile Iterator in Profiles)
                            {
                                if (Iterator.ID == profile.ID)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            // if not found then delete it
                            if (!found && !DelSysProfile(Master, profile.ID))
                            {
                                return false;
                            }
                            // A deleted profile's successors move down one index.
                            if (!found)
                            {
                                i--;
                                wcnt--;
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // error
                    return false;
                }

                // INS OR REPLACE NEW ENTRIES
                foreach (Mx5BL3Profile Iterator in Profiles)
                {
                    Mx5BL3Profile deviceProfile = GetSysProfile(Master, Iterator.ID);

                    // Unchanged profiles are skipped, so calling again with the same list writes
                    // nothing.
                    if (deviceProfile == null ||
                        !Iterator.GetBytes().SequenceEqual(deviceProfile.GetBytes()))
                    {
                        // SetSysProfile reads back and compares, so every write made here is also
                        // verified.
                        if (!SetSysProfile(Master, Iterator))
                        {
                            return false;
                        }
                    }
                }

            }

            return true;

        }

        /// <summary>
        /// Same two-pass delete-then-write sync as UpdSysProfiles, applied to the application
        /// profiles.
        /// </summary>
        public static bool UpdAppProfiles(Mx5Bl3Master Master, List<Mx5BL3Profile> Profiles)
        {

            if (Profiles != null)
            {
                // ERASE OLD ENTRIES
                UInt16 wcnt = 0;
                Mx5BL3Profile profile = null;

                if (Master.ReadProfile(
                    (byte)MX5_PROFILETYPE.E_PROFILETYPE_APP,
                    (byte)MX5_PROFILEKEY.E_PROFILEKEY_NUMBEROF,
                    ref wcnt, out profile))
                {
                    for (UInt16 i = 0; i < wcnt; i++)
                    {

                        if (Master.ReadProfile(
                            (byte)MX5_PROFILETYPE.E_PROFILETYPE_APP,
                            (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYINDEX,
                            ref i, out profile))
                        {
                            // find if in our list
                            bool found = false;
                            foreach (Mx5BL3Profile Iterator in Profiles)
                            {
                                if (Iterator.ID == profile.ID)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            // if not found then delete it
                            if (!found && !DelAppProfile(Master, profile.ID))
                            {
                                return false;
                            }
                            // A deleted profile's successors move down one index.
                            if (!found)
                            {
                                i--;
                                wcnt--;
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // error
                    return false;
                }

                // INS OR REPLACE NEW ENTRIES
                foreach (Mx5BL3Profile Iterator in Profiles)
                {
                    Mx5BL3Profile deviceProfile = GetAppProfile(Master, Iterator.ID);

                    if (deviceProfile == null ||
                        !Iterator.GetBytes().SequenceEqual(deviceProfile.GetBytes()))
                    {
                        if (!SetAppProfile(Master, Iterator))
                        {
                            return false;
                        }
                    }
                }

            }

            return true;

        }



        /// <summary>
        /// Splits a flat file of back-to-back profiles. Each Mx5BL3Profile is built at the current
        /// offset, and the offset then moves on by that profile's serialized length. A null file
        /// gives null and an empty file gives an empty list.
        /// </summary>
        public static List<Mx5BL3Profile> GetProfiles(byte[] file)
        {
            if (file != null)
            {
                List<Mx5BL3Profile> profiles = new List<Mx5BL3Profile>();

                for (int offset = 0; offset < file.Length; )
                {
                    Mx5BL3Profile profile = new Mx5BL3Profile(file, offset);

                    if (profile != null)
                    {
                        profiles.Add(profile);
                        // For example, profiles of 12 and 20 bytes are read at offsets 0 and 12,
                        // and the loop ends at offset 32.
                        offset += profile.GetBytes().Length;
                    }
                    else
                    {
                        return null;
                    }
                }

                return profiles;

            }

            return null;

        }

        /// <summary>
        /// Same walk as GetProfiles, but it stops at the first profile whose ID matches; it returns
        /// null when none matches or the file is null.
        /// </summary>
        public static Mx5BL3Profile GetProfile(byte[] file, UInt16 Id)
        {
            if (file != null)
            {
                for (int offset = 0; offset < file.Length; )
                {
                    Mx5BL3Profile profile = new Mx5BL3Profile(file, offset);

                    if (profile != null)
                    {
                        if (profile.ID == Id)
                        {
                            return profile;
                        }
                        offset += profile.GetBytes().Length;
                    }
                    else
                    {
                        return null;
                    }
                }

            }

            return null;

        }

        /// <summary>
        /// If IDs repeat in the list, the first match is returned.
        /// </summary>
        public static Mx5BL3Profile GetProfile(List<Mx5BL3Profile> Profiles, UInt16 Id)
        {

            if (Profiles != null)
            {
                foreach (Mx5BL3Profile Iterator in Profiles)
                {
                    if (Iterator.ID == Id)
                    {
                        return Iterator;
                    }
                }
            }

            return null;

        }




        /// <summary>
        /// Reads the count, then each profile by index, and joins their serialized bytes in index
        /// order. An index that fails to read is skipped rather than ending the loop. The result is
        /// null when the count read fails, the count is 0 or no index read succeeds.
        /// </summary>
        private static byte[] GetProfileFile(Mx5Bl3Master Master, byte file)
        {


            byte[] bytes = null;
            UInt16 numberOfProfiles = 0;
            Mx5BL3Profile responseProfile = null;

            // GET NUMBER OF PROFILES
            if (Master.ReadProfile(
                file,
                (byte)MX5_PROFILEKEY.E_PROFILEKEY_NUMBEROF,
                ref numberOfProfiles, out responseProfile))
            {
                // GET ALL PROFILE FILES
                for (UInt16 id = 0; id < numberOfProfiles; id++)
                {
                    if (Master.ReadProfile(
                        file,
                        (byte)MX5_PROFILEKEY.E_PROFILEKEY_BYINDEX,
                        ref id, out responseProfile))
                    {
                        byte[] bytes2 = responseProfile.GetBytes();

                        if (bytes == null)
                        {
                            bytes = bytes2;
                        }
                        else
                        {
                            // The buffer grows by copying the old bytes and then the new ones; for
                            // example, 12 + 20 bytes give a 32-byte buffer with the second profile
                            // at offset 12.
                            byte[] buffer =
                                new byte[bytes.Length + bytes2.Length];

                            Array.Copy(bytes, buffer, bytes.Length);
                            Array.Copy(bytes2, 0,
                                buffer, bytes.Length, bytes2.Length);

                            bytes = buffer;
                        }
                    }
                }
            }

            return bytes;

        }


        /// <summary>
        /// Issues GetInfo through a new Mx5Bl3FmdDl and ignores whether it succeeded.
        /// </summary>
        public static void Jmp2Bl3(Mx5Bl3Master Master)
        {
            Mx5Bl3FmdDl bl3 = new Mx5Bl3FmdDl(Master);
            bl3.GetInfo();
         }


        public static byte[] GetFlashInfo(Mx5Bl3Master Master)
        {
            Mx5Bl3FmdDl bl3 = new Mx5Bl3FmdDl(Master);

            if (bl3.GetInfo())
            {
                // On success, the response is returned without its three-byte header, as
                // AdmGetHwId does.
                byte[] buffer = new byte[Master.RESPONSE.Length - 3];
                Array.Copy(Master.RESPONSE, 3, buffer, 0, buffer.Length);
				return buffer;
            }

            return null;
        }

        public static bool GetFlashCrc32(Mx5Bl3Master Master, UInt32 Address, Int32 Size, out UInt32 Crc32)
        {
            Mx5Bl3FmdDl bl3 = new Mx5Bl3FmdDl(Master);
            // GetInfo is called with the address and size; if it fails, Crc32 is set to 0 and the
            // result is false.
            if (!bl3.GetInfo(Address, Size))
            {
                Crc32 = 0;
                return false;
            }

            // The checksum is the last four response bytes in host byte order; on a little-endian
            // host, a response ending 78 56 34 12 gives 0x12345678.
            Crc32 = BitConverter.ToUInt32(Master.RESPONSE, Master.RESPONSE.Length - 4);
			return true;
        }

        public static bool BurnFlash(Mx5Bl3Master Master, UInt32 Address, Byte[] Data)
        {
            Mx5Bl3FmdDl bl3 = new Mx5Bl3FmdDl(Master);
            // The result is the helper's own success flag; nothing else is checked here.
            return bl3.BurnFlash(Address, Data);
        }

        public static bool DecryptFlash(Mx5Bl3Master Master, UInt32 Address, UInt32 Offset, Int32 Size, Mx5TDesCertificate Cert)
        {
            Mx5Bl3FmdDl bl3 = new Mx5Bl3FmdDl(Master);
            return bl3.DecryptFlash(Address, Offset, Size, Cert);

        }

        public static Mx5TDesCertificate GetTDesCertificate( Mx5Bl3Master Master, byte key_id, byte[] iv, byte[] key)
        {
            // key_id, iv and key go straight to Master.GetCert, and the certificate returned is
            // the type DecryptFlash takes.
            Mx5TDesCertificate cert = Master.GetCert( key_id, iv, key );

            return cert;
        }

        #region XmlHelper
        /// <summary>
        /// Validate gates Read, so a file that fails validation gives null; the constructor without
        /// arguments chooses the source on its own.
        /// </summary>
        public static List<Mx5XmlDevice> GetXmlDevices()
        {
            Mx5XmlDevices devices = new Mx5XmlDevices();

            if (devices.Validate())
            {
                devices.Read();
                return devices.DEVICES;
            }

            return null;
        }

        public static List<Mx5XmlDevice> GetXmlDevices(string XmlFilename)
        {
            Mx5XmlDevices devices = new Mx5XmlDevices(XmlFilename);

            if (devices.Validate())
            {
                devices.Read();
                return devices.DEVICES;
            }

            return null;
        }

        public static List<Mx5XmlProfileDefs.Mx5XmlProfile> GetXmlProfiles()
        {
            Mx5XmlProfiles profiles = new Mx5XmlProfiles();

            if (profiles.Validate())
            {
                profiles.Read();
                return profiles.XMLPROFILES;
            }

            return null;
        }

        public static List<Mx5XmlProfileDefs.Mx5XmlProfile> GetXmlProfiles(string XmlFilename)
        {
            Mx5XmlProfiles profiles = new Mx5XmlProfiles(XmlFilename);

            if (profiles.Validate())
            {
                profiles.Read();
                return profiles.XMLPROFILES;
            }

            return null;
        }

        #endregion

        #region HelperFunctions
        /// <summary>
        /// An exact, case-sensitive match against five fixed strings; any other value, including
        /// null, gives false.
        /// </summary>
        public static bool IsBootload(string PidVid)
        {
            if (String.Compare(PidVid, "09809100") == 0)
				return true;

            if (String.Compare(PidVid, "09809200") == 0)
				return true;
            
			if (String.Compare(PidVid, "09809300") == 0)
				return true;

            if (String.Compare(PidVid, "09809340") == 0)
				return true;

            if (String.Compare(PidVid, "09809140") == 0)
				return true;

			return false;
		}


        public static bool IsHexPrintable(byte hex)
        {
            // The printable ASCII range, from space (0x20) through tilde (0x7E).
            return (hex >= 0x20 && hex <= 0x7e);
        }

        public static string Hex2String(byte hex)
        {
            string str;

            if (IsHexPrintable(hex))
            {
                // string is printable
                str = Convert.ToChar(hex).ToString();
            }
            else
            {
                // string is non-ascii characters
                str = " ";
            }

            // The result is the character, or a space for non-printable bytes, followed by the
            // decimal value in parentheses; for example, 0x41 gives "A (65)" and 0x0A gives "
            // (10)".
            str = str + " (" + hex.ToString() + ")";

            return str;
        }

        /// <summary>
        /// Reverses Hex2String by dropping the first three characters and parsing the decimal
        /// number up to ')'; for example, "A (65)" becomes "65)", splits to "65" and returns 65.
        /// Null or a string shorter than four characters gives 0, and a non-numeric value throws.
        /// </summary>
        public static byte String2Hex(string str)
        {
            if (str == null)
            {
                return (byte)0;
            }
            if (str.Length < 4)
            {
                return (byte)0;
            }

            // parse out hex numbers from format: xxx (nn)
            char[] separator = {')'};
            String[] words;
            words = str.Substring(3).Split(separator);

            try
            {
                return byte.Parse(words[0]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

    }
}
