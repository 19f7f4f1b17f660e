/*
 * Static helpers that find attached HID devices by a fresh USB enumeration on each call, open a
 * device link (Mx5UsbPosh) or its channels, and wrap the link in a comm object to get a master
 * that sends commands. A typical path runs from GetDevices or OpenPosh, through TieBL3Master or
 * TieSrlMaster, to LED, admin, profile or flash calls on that master, and ends with UntieMaster
 * and ClosePosh. Replies are read from the master's RESPONSE buffer, so each helper reads it right
 * after its own command. Profile files 0 (system) and 1 (application) are handled as profile byte
 * arrays packed back to back. GetProfileFile builds them and GetProfiles splits them again, while
 * UpdSysProfiles and UpdAppProfiles sync a device file to a list through delete, write and
 * readback.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;

using Mx5Cpp;
using DraveDor.Mx5Comm;
using DraveDor.Mx5Security;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Protocol;


namespace DraveDor
{
    /// <summary>
    /// Static facade over the Zenrator USB, bootloader and profile layers. Most methods return null
    /// or false on any failure rather than throwing.
    /// </summary>
    public class DraveDorApi
    {
        /// <summary>
        /// 0x0D is the ASCII carriage-return code, exposed as a public constant for callers.
        /// </summary>
        public const byte ZENRATOR_ASCII_CR = 0x0D;

        ///////////////////////////////////////////////////////////////////
        // Device
        ///////////////////////////////////////////////////////////////////
        public static List<Mx5Hub> GetHubs( )
        {
            // Each call builds a new Mx5Usb and enumerates afresh, so the returned HUBS list
            // belongs to that instance and reflects only that moment.
            Mx5Usb mx5Usb = new Mx5Usb( );
            int result = mx5Usb.GetAllUsbHubs( );
            // A count of zero or less gives null rather than an empty list, matching GetDevices.
            if( result > 0 )
            {
                return mx5Usb.HUBS;
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty list, when no matching device is attached, so callers must
        /// null-check before iterating.
        /// </summary>
        public static List<Mx5UsbDevice> GetDevices( )
        {
            Mx5Usb mx5Usb = new Mx5Usb( );
            // The enumeration is filtered by the 0x0980 argument, and the count it returns decides
            // between the DEVICES list and null.
            int result = mx5Usb.GetAllUsbHidDevices( 0x0980 ); // 0x09809100
            if( result > 0 )
            {
                return mx5Usb.DEVICES;
            }

            return null;
        }

        public static Mx5UsbDevice GetDevice( string Id )
        {
            Mx5Usb mx5Usb = new Mx5Usb( );
            // This is the same fresh enumeration as GetDevices, and the Id lookup runs on this
            // instance's list, so a device that is not present now is not found even if it was
            // seen earlier.
            int result = mx5Usb.GetAllUsbHidDevices( 0x0980 ); // 0x09809100
            if( result > 0 )
            {
                // Whatever Mx5Usb.GetDevice returns for an unknown Id is passed straight back.
                return mx5Usb.GetDevice( Id );
            }
            return null;
        }

        /// <summary>
        /// Presence is judged by RegId alone, on a fresh enumeration each call. Returns false both
        /// when the device is gone and when enumeration finds nothing.
        /// </summary>
        public static bool IsAlive( Mx5UsbDevice Device )
        {
            // Because GetDevices re-enumerates, every IsAlive call repeats a full USB scan.
            List<Mx5UsbDevice> devices = GetDevices( );
            if( devices != null )
            {
                foreach( Mx5UsbDevice candidate in devices )
                {
                    if( candidate.RegId == Device.RegId )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        ///////////////////////////////////////////////////////////////////
        // Open POSH
        ///////////////////////////////////////////////////////////////////
        public static Mx5UsbPosh OpenPosh( string SerialNumber )
        {
            // Devices are opened one at a time and checked by the serial reported on the open
            // link, so a device's serial is known only after its link is opened.
            List<Mx5UsbDevice> devices = GetDevices( );
            if( devices != null )
            {
                foreach( Mx5UsbDevice Device in devices )
                {
                    // The device overload returns null for a link that is already open, so such a
                    // device is skipped and never compared.
                    Mx5UsbPosh Posh = OpenPosh( Device );
                    if( Posh != null )
                    {
                        // The comparison ignores case, so "ab12" matches "AB12".
                        if( string.Compare( Posh.SerialNumber, SerialNumber, true ) == 0 )
                        {
                            // The first match is returned still open and the caller owns it, to be
                            // closed later with ClosePosh. Devices after it in the list are never
                            // opened.
                            return Posh;
                        }
                        else
                        {
                            // ClosePosh closes only HID links, so a non-matching link on another
                            // interface is left open here.
                            ClosePosh( Posh );
                        }
                    }
                }
            }
            return null;
        }

        public static Mx5UsbPosh OpenPosh( string SerialNumber, out Mx5UsbDevice Device )
        {
            List<Mx5UsbDevice> devices = GetDevices( );
            if( devices != null )
            {
                foreach( Mx5UsbDevice device in devices )
                {
                    Mx5UsbPosh Posh = OpenPosh( device );
                    if( Posh != null )
                    {
                        if( string.Compare( Posh.SerialNumber, SerialNumber, true ) == 0 )
                        {
                            // Device is set to the enumeration entry that the returned link was
                            // opened from.
                            Device = device;
                            return Posh;
                        }
                        else 
                        {
                            ClosePosh( Posh );
                        }
                    }
                }
            }
            // The out parameter must be assigned on every path, so it is set to null when no
            // serial matches or nothing is attached.
            Device = null;
            return null;
        }

        /// <summary>
        /// Returns null when the device's posh is already open, so a device held elsewhere is
        /// skipped rather than shared.
        /// </summary>
        public static Mx5UsbPosh OpenPosh( Mx5UsbDevice Device )
        {
            // GetPosh gives the device's current link object, and its IsOpen state is checked
            // before anything is opened.
            Mx5UsbPosh Posh = Device.GetPosh( );
            if( Posh.IsOpen )
            {
                return null;
            }
            // A fresh link comes from Mx5Usb.PoshOpen and is then opened, and the caller must pair
            // it with ClosePosh.
            Posh = Mx5Usb.PoshOpen( Device );
            if( Posh != null )
            {
                Posh.Open( );
                return Posh;
            }
            return null;
        }

        public static Mx5Bl3Master TieBL3Master( Mx5UsbPosh Posh )
        {
            // The comm object is created in IMPLEMENT_MASTER mode and bound to the link before
            // Start. The returned master reaches it through MX5COMM, which UntieMaster later
            // stops.
            Mx5Comm.Mx5Comm mx5Comm = new Mx5Comm.Mx5Comm( (int)Mx5Implement.IMPLEMENT_MASTER );
            mx5Comm.Bind( Posh );
            mx5Comm.Start( );

            // The link stays with the caller, and untying the master does not close it, so
            // ClosePosh is still needed afterward.
            return new Mx5Bl3Master( mx5Comm );
        }

        /// <summary>
        /// PortStr is expected to carry the port name in parentheses, e.g. "USB Serial (COM7)"
        /// yields "COM7". Without both brackets the Substring call throws.
        /// </summary>
        public static Mx5SrlMaster TieSrlMaster( Mx5UsbPosh Posh )
        {
            // The as cast yields null when the link's interface is not an Mx5UsbVrsIf, and reading
            // PortStr then throws, so this overload requires a virtual serial link.
            string srlpath = ( Posh.getIf( ) as Mx5UsbVrsIf ).PortStr;
            int endIndex = 0;
            // IndexOf returns -1 when "(" is absent, and the +1 turns that into a start of 0.
            int startIndex = srlpath.IndexOf( "(" ) + 1;
            endIndex = srlpath.IndexOf( ")" );
            // For "USB Serial (COM7)", startIndex is 12 and endIndex is 16, so Substring(12, 4)
            // gives "COM7".
            string srlPort = srlpath.Substring( startIndex, endIndex - startIndex );

            Mx5Comm.Mx5Comm mx5Comm = new Mx5Comm.Mx5Comm( (int)Mx5Implement.IMPLEMENT_SRLMASTER );
            // Unlike TieBL3Master, the comm is bound to the port name string instead of the link
            // object.
            mx5Comm.Bind( srlPort );
            mx5Comm.Start( );

            return new Mx5SrlMaster( mx5Comm );
        }

        /// <summary>
        /// A bootloader master is stopped, while a serial master below is closed. The two kinds of
        /// master are torn down differently.
        /// </summary>
        public static void UntieMaster( Mx5Bl3Master Master )
        {
            // Only Stop is called here, with no Close as in the serial overload, and the link
            // stays open until ClosePosh.
            Master.MX5COMM.Stop( );
        }

        public static void UntieMaster( Mx5SrlMaster Master )
        {
            // TieSrlMaster starts the comm thread too; without Stop it runs on after the port closes.
            Master.MX5COMM.Stop( );
            // Close runs only after Stop has returned.
            Master.MX5COMM.Close( );
        }

        /// <summary>
        /// Only HID links are closed here. A posh on any other interface stays open.
        /// </summary>
        public static void ClosePosh( Mx5UsbPosh Posh )
        {
            // The test is on the runtime type of getIf's result, so subclasses of Mx5UsbHidIf also
            // pass it.
            if( Posh.getIf( ) is Mx5UsbHidIf )
            {
                Posh.Close( );
            }
        }

        /// <summary>
        /// The match is decided on the first channel's serial only. When it does not match, every
        /// channel opened for that device is closed before trying the next one.
        /// </summary>
        public static List<Mx5UsbChannel> OpenChannel( string SerialNumber, int port )
        {
            // This is the same fresh-enumeration search as OpenPosh by serial, but over channels
            // opened on the given port number.
            List<Mx5UsbDevice> Devices = GetDevices( );
            if( Devices != null )
            {
                foreach( Mx5UsbDevice Device in Devices )
                {
                    List<Mx5UsbChannel> Channels = OpenChannel( Device, port );
                    if( Channels != null )
                    {
                        // Channels[0] is indexed directly, so a non-null empty list makes this
                        // throw ArgumentOutOfRangeException. The comparison ignores case.
                        if( string.Compare( Channels[ 0 ].SerialNumber, SerialNumber, true ) == 0 )
                        {
                            // The matched list is returned open, and the caller closes each
                            // channel with CloseChannel.
                            return Channels;
                        }
                        else
                        {
                            foreach( Mx5UsbChannel channel in Channels )
                            {
                                CloseChannel( channel );
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static List<Mx5UsbChannel> OpenChannel( Mx5UsbDevice Device, int port )
        {
            // The null check only passes ChannelOpen's result through, so a null from it is
            // returned unchanged.
            List<Mx5UsbChannel> Channels = Mx5Usb.ChannelOpen( Device, port );
            if( Channels != null )
            {
                return Channels;
            }
            return null;
        }

        public static void CloseChannel( Mx5UsbChannel Channel )
        {
            // Close is called directly, with no interface test of the kind ClosePosh makes.
            Channel.Close( );
        }

        public static void Jmp2App( Mx5Bl3Master Master )
        {
            // A null master is ignored silently, as in the LED and beeper helpers below.
            if( Master != null )
            {
                // USER_RESET is sent with no payload, and its result is not returned, so the
                // caller cannot tell whether the reset was accepted.
                Master.User(
                       (byte)Mx5Bl3Master.Mx5User.USER_RESET
                       );
            }
        }

        /// <summary>
        /// The leading byte 1 in the USER_LED call selects the LED, and 0 selects the beeper, as in
        /// Beep01 and Beep. The packed fields are on-time, off-time, count and stop state.
        /// </summary>
        public static void Led01( Mx5Bl3Master Master, bool oo )
        {
            if( Master != null )
            {
                Mx5LedBeep beep;
                // true gives stop state 1 and false gives stop state 0, and both use 100 on, 100
                // off and count 1.
                if( oo )
                {
                    beep = new Mx5LedBeep( 100, 100, 1, 1 );
                }
                else
                {
                    beep = new Mx5LedBeep( 100, 100, 1, 0 );
                }

                // Two byte arrays follow the command: the one-byte selector and the 16-byte packed
                // timing from BYTES.
                Master.User(
                        (byte)Mx5Bl3Master.Mx5User.USER_LED,
                        new byte[ 1 ] { 1 }, beep.BYTES
                        );
            }
        }

        public static void Led( Mx5Bl3Master Master, uint On, uint Off, uint Count, uint Stop )
        {
            if( Master != null )
            {
                // The values are passed through unchanged, so any pattern other than the fixed
                // ones in Led01 and FlashLED is sent through here.
                Mx5LedBeep beep = new Mx5LedBeep( On, Off, Count, Stop );

                Master.User(
                        (byte)Mx5Bl3Master.Mx5User.USER_LED,
                        new byte[ 1 ] { 1 }, beep.BYTES
                        );
            }
        }

        public static void Beep01( Mx5Bl3Master Master, bool oo )
        {
            if( Master != null )
            {
                Mx5LedBeep beep;
                // This matches Led01 except for count 0, and oo still picks stop state 1 or 0.
                if( oo )
                {
                    beep = new Mx5LedBeep( 100, 100, 0, 1 );
                }
                else
                {
                    beep = new Mx5LedBeep( 100, 100, 0, 0 );
                }

                Master.User(
                        (byte)Mx5Bl3Master.Mx5User.USER_LED,
                        new byte[ 1 ] { 0 }, beep.BYTES
                        );
            }
        }

        public static void Beep( Mx5Bl3Master Master, uint On, uint Off, uint Count, uint Stop )
        {
            if( Master != null )
            {
                // The packing is the same as in Led, sent with selector 0.
                Mx5LedBeep beep = new Mx5LedBeep( On, Off, Count, Stop );

                Master.User(
                        (byte)Mx5Bl3Master.Mx5User.USER_LED,
                        new byte[ 1 ] { 0 }, beep.BYTES
                        );
            }
        }

        /// <summary>
        /// The on and off patterns are swapped compared with Led01: true sends count 0 and stop 0.
        /// </summary>
        public static void FlashLED( Mx5Bl3Master Master, bool oo )
        {
            if( Master != null )
            {
                Mx5LedBeep flashLed;
                if( oo )
                {
                    // false gives count 1 and stop 1, the same pattern as Led01(true) but with 300
                    // instead of 100 for the timers.
                    flashLed = new Mx5LedBeep( 300, 300, 0, 0 );
                }
                else
                {
                    flashLed = new Mx5LedBeep( 300, 300, 1, 1 );
                }

                Master.User(
                       (byte)Mx5Bl3Master.Mx5User.USER_LED,
                       new byte[ 1 ] { 1 },
                       flashLed.BYTES
                       );
            }
        }

        /// <summary>
        /// oo2 changes only the stop state when oo is false, giving 1 when oo2 is set and 0
        /// otherwise.
        /// </summary>
        public static void FlashLED( Mx5Bl3Master Master, bool oo, bool oo2 )
        {
            if( Master != null )
            {
                Mx5LedBeep flashLed;
                // When oo is true the result is (300, 300, 0, 0) whatever oo2 is. With oo false,
                // oo2 true gives (300, 300, 1, 1), as in the two-argument overload, and oo2 false
                // gives (300, 300, 1, 0).
                if( oo2 )
                {
                    if( oo )
                    {
                        flashLed = new Mx5LedBeep( 300, 300, 0, 0 );
                    }
                    else
                    {
                        flashLed = new Mx5LedBeep( 300, 300, 1, 1 );
                    }
                }
                else
                {
                    if( oo )
                    {
                        flashLed = new Mx5LedBeep( 300, 300, 0, 0 );
                    }
                    else
                    {
                        flashLed = new Mx5LedBeep( 300, 300, 1, 0 );
                    }
                }

                // Selector 1 sends this to the LED, as in Led01.
                Master.User(
                       (byte)Mx5Bl3Master.Mx5User.USER_LED,
                       new byte[ 1 ] { 1 },
                       flashLed.BYTES
                       );
            }
        }

        /// <summary>
        /// The first 3 response bytes are a header and are skipped. A response of 6 bytes or more
        /// returns its payload as is.
        /// </summary>
        public static byte[] AdmGetHwId( Mx5Bl3Master Master )
        {
            if( Master != null )
            {
                // ADMIN_INFO is sent with a one-byte payload of 0, and the reply is then read from
                // Master.RESPONSE.
                if( Master.Admin( (byte)Mx5Bl3Master.Mx5Admin.ADMIN_INFO,
                    new byte[] { 0 }, null ) )
                {
                    // A reply of two bytes or fewer gives null, because even the header is
                    // incomplete.
                    if( Master.RESPONSE.Length > 2 )
                    {
                        if( Master.RESPONSE.Length > 5 )
                        {
                            // For example, a 9-byte reply yields a 6-byte array holding reply
                            // bytes 3 to 8.
                            byte[] retVal = new byte[ Master.RESPONSE.Length - 3 ];
                            Array.Copy( Master.RESPONSE, 3, retVal, 0, retVal.Length );
                            return retVal;
                        }
                        else
                        {
                            // Replies of 3, 4 or 5 bytes get a fixed 14-byte buffer, and any byte
                            // not set below stays 0.
                            byte[] retVal = new byte[ 14 ];
                            if( Master.RESPONSE.Length == 5 )
                            {
                                // Only a 5-byte reply has its two bytes after the header copied to
                                // index 0 and 1. With 3 or 4 bytes those stay 0, and a 4-byte
                                // reply's single byte after the header is dropped.
                                retVal[ 0 ] = Master.RESPONSE[ 3 ];
                                retVal[ 1 ] = Master.RESPONSE[ 4 ];
                            }

                            // In this short-reply path, index 2 to 5 always receive the ASCII
                            // characters '1', '8', '0', '0'.
                            retVal[ 2 ] = Convert.ToByte( '1' );
                            retVal[ 3 ] = Convert.ToByte( '8' );
                            retVal[ 4 ] = Convert.ToByte( '0' );
                            retVal[ 5 ] = Convert.ToByte( '0' );

                            return retVal;
                        }
                    }
                }
            }
            return null;
        }

        public static byte[] AdmGetHwId(Mx5SrlMaster Master)
        {
            // The serial overload delegates to Master.getHWID, with no null check or header
            // stripping here.
            return Master.getHWID();
        }

        public static bool AdmEraseAll( Mx5Bl3Master Master )
        {
            if( Master != null )
            {
                // ADMIN_ERASEALL carries no payload, and the returned bool is Admin's own result,
                // with no readback.
                return Master.Admin( 
                    (byte)Mx5Bl3Master.Mx5Admin.ADMIN_ERASEALL
                    );
            }
            return false;
        }

        /// <summary>
        /// Selector 0 on RemoveProfile removes the whole file, with the id ignored. File 0 holds
        /// system profiles and file 1 holds application profiles.
        /// </summary>
        public static bool RemoveAllSysProfiles( Mx5Bl3Master Master )
        {
            if( Master != null )
            {
                // The arguments are file, selector and id, in the same order ReadProfile takes
                // them.
                return Master.RemoveProfile(
                    (byte)0,
                    (byte)0, 0
                    );
            }
            return false;
        }

        public static bool RemoveAllAppProfiles( Mx5Bl3Master Master )
        {
            if( Master != null )
            {
                // This is the same call as RemoveAllSysProfiles, aimed at file 1.
                return Master.RemoveProfile(
                    (byte)1,
                    (byte)0, 0
                    );
            }
            return false;
        }

        /// <summary>
        /// Profile 0x3000 is read on its own and appended after the listed system profiles. With no
        /// system profile file, it alone is returned, and null comes back if it cannot be read.
        /// </summary>
        public static byte[] GetSysProfileFile( Mx5Bl3Master Master )
        {
            // Profile 0x3000 is read first by id, and a failed read returns null here even if file
            // 0 holds other profiles.
            Mx5BL3Profile blProfile = GetSysProfile( Master, 0x3000 );
            if( blProfile != null )
            {
                // GetProfileFile does not test Master for null, but a null Master never reaches it
                // because GetSysProfile has already returned null.
                byte[] sysFiles = GetProfileFile( Master, 0 );
                if( sysFiles != null )
                {
                    // For example, a 40-byte system file and a 12-byte 0x3000 profile give a
                    // 52-byte array with that profile at offset 40.
                    byte[] retVal = new byte[ sysFiles.Length
                        + blProfile.GetBytes( ).Length ];
                    Array.Copy( sysFiles, retVal, sysFiles.Length );
                    Array.Copy( blProfile.GetBytes( ), 0, retVal,
                        sysFiles.Length, blProfile.GetBytes( ).Length );

                    return retVal;
                }
                else
                {
                    return blProfile.GetBytes( );
                }
            }
            return null;
        }

        public static byte[] GetAppProfileFile( Mx5Bl3Master Master )
        {
            // This returns null when file 1 is empty or its count cannot be read, because
            // GetProfileFile starts from a null buffer.
            return GetProfileFile( Master, 1 );
        }

        public static List<Mx5BL3Profile> GetSysProfiles( Mx5Bl3Master Master )
        {
            byte[] profilesFile = GetSysProfileFile( Master );
            // GetProfiles turns a null file into null, so a failed read comes back as null, not as
            // an empty list.
            return GetProfiles( profilesFile );
        }

        public static List<Mx5BL3Profile> GetAppProfiles( Mx5Bl3Master Master )
        {
            byte[] profilesFile = GetAppProfileFile( Master );
            return GetProfiles( profilesFile );
        }

        public static Mx5BL3Profile GetSysProfile( Mx5Bl3Master Master, UInt16 Id )
        {
            Mx5BL3Profile Profile = null;
            // Selector 2 reads one profile by id. Id is passed by ref but is this method's own
            // copy, so any change ReadProfile makes to it is not seen by the caller.
            if( Master != null && Master.ReadProfile( (byte)0,
                (byte)2, ref Id, out Profile ) )
            {
                return Profile;
            }
            
            return null;
        }

        public static Mx5BL3Profile GetAppProfile( Mx5Bl3Master Master, UInt16 Id )
        {
            Mx5BL3Profile Profile = null;
            // This is the same read by id, aimed at file 1.
            if( Master != null && Master.ReadProfile( (byte)1,
                (byte)2, ref Id, out Profile ) )
            {
                return Profile;
            }
            
            return null;
        }

        /// <summary>
        /// A write counts as done only when reading the profile back gives byte-identical data.
        /// </summary>
        public static bool SetSysProfile( Mx5Bl3Master Master, Mx5BL3Profile Profile )
        {
            if( Master != null )
            {
                // The readback below looks the profile up by Profile.ID, so a write stored under a
                // different id reads as a failure.
                if( Master.WriteProfile( (byte)0, Profile ) )
                {
                    Mx5BL3Profile mx5Profile = GetSysProfile( Master, Profile.ID );
                    // SequenceEqual compares the length and every byte, so a profile that reads
                    // back shorter or longer also counts as failed.
                    if( mx5Profile != null && Enumerable.SequenceEqual(Profile.GetBytes(),mx5Profile.GetBytes()) )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool SetAppProfile( Mx5Bl3Master Master, Mx5BL3Profile Profile )
        {
            if( Master != null )
            {
                if( Master.WriteProfile( (byte)1, Profile ) )
                {
                    // p1 is taken before the readback, and the steps match SetSysProfile, written
                    // out with explicit branches.
                    byte[] p1 = Profile.GetBytes( );
                    Mx5BL3Profile mx5Profile = GetAppProfile( Master, Profile.ID );
                    // A failed readback returns false even though the write itself reported
                    // success.
                    if( mx5Profile == null )
                    {
                        return false;
                    }
                    byte[] p2 = mx5Profile.GetBytes( );
                    if( Enumerable.SequenceEqual( p1, p2 ) )
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Selector 2 addresses a single profile by id, matching ReadProfile's selector 2.
        /// </summary>
        public static bool DelSysProfile( Mx5Bl3Master Master, UInt16 Id )
        {
            if( Master != null )
            {
                // This returns RemoveProfile's bool directly, with no readback, unlike
                // SetSysProfile.
                return Master.RemoveProfile( (byte)0,
                    (byte)2, Id );
            }
            return false;
        }

        public static bool DelAppProfile( Mx5Bl3Master Master, UInt16 Id )
        {
            if( Master != null )
            {
                return Master.RemoveProfile( (byte)1,
                    (byte)2, Id );
            }
            return false;
        }

        /// <summary>
        /// Works in two passes. The first deletes device profiles whose ID is not in the list, and
        /// the second writes only profiles that are missing or differ. It stops at the first
        /// failure, so the device may be left partly updated. A null list changes nothing and
        /// returns true.
        /// </summary>
        public static bool UpdSysProfiles( Mx5Bl3Master Master, List<Mx5BL3Profile> Profiles )
        {
            if( Profiles != null )
            {
                {
                    //Delete
                    UInt16 profileCount = 0;
                    Mx5BL3Profile profile = null;
                    // Selector 0 returns the profile count through profileCount, and the profile
                    // out value is not used from this call.
                    if( Master.ReadProfile( (byte)0,
                        (byte)0, ref profileCount, out profile ) )
                    {
                        // A deletion moves the later profiles down one index, so the loop steps
                        // back and counts one fewer.
                        for( UInt16 index = 0; index < profileCount; index++ )
                        {
                            // Selector 1 reads by position, with index passed by ref as that
                            // position.
                            if( Master.ReadProfile(
                                (byte)0,
                                (byte)1, ref index, out profile ) )
                            {
                                bool del = true;
                                // Matching here is by ID only, so a kept profile whose bytes
                                // differ is left for the second pass to rewrite.
                                foreach( Mx5BL3Profile Profile in Profiles )
                                {
                                    if( Profile.ID == profile.ID )
                                    {
                                        del = false;
                                        break;
                                    }
                                }
                                if( del )
                                {
                                    // A failed delete returns at once, which leaves earlier
                                    // deletions in place and performs no writes.
                                    if( !DelSysProfile( Master, profile.ID ) )
                                    {
                                        return false;
                                    }
                                    // The next profile moved down into this index.
                                    index--;
                                    // For example, with count 3 and the profile at index 0
                                    // deleted, index-- wraps the UInt16 to 65535. The loop's
                                    // index++ wraps it back to 0, so the profile that moved into
                                    // index 0 is read next against a count of 2.
                                    profileCount--;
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
                        return false;
                    }
                }

                // Profiles are written in list order, and each one that is written goes through
                // SetSysProfile, which reads it back again to verify.
                foreach( Mx5BL3Profile Profile in Profiles )
                {
                    Mx5BL3Profile mx5Profile = GetSysProfile(
                        Master, Profile.ID );
                    // A profile that is absent on the device or has different bytes is written,
                    // while identical ones cause no write.
                    if( mx5Profile == null
                        || !Enumerable.SequenceEqual( Profile.GetBytes( ),
                        mx5Profile.GetBytes( ) )
                        )
                    {
                        if( !SetSysProfile( Master, Profile ) )
                        {
                            return false;
                        }
                    }
                }
            }

            // This is also reached with a null list, where nothing was read or changed.
            return true;
        }

        /// <summary>
        /// Same two-pass sync as UpdSysProfiles, applied to file 1.
        /// </summary>
        public static bool UpdAppProfiles( Mx5Bl3Master Master, List<Mx5BL3Profile> Profiles )
        {
            if( Profiles != null )
            {
                {
                    //Delete
                    UInt16 profileCount = 0;
                    Mx5BL3Profile profile = null;
                    if( Master.ReadProfile( (byte)1,
                        (byte)0, ref profileCount, out profile ) )
                    {
                        // File 1 is walked by position once selector 0 has given the count, in the
                        // same way as in UpdSysProfiles.
                        for( UInt16 index = 0; index < profileCount; index++ )
                        {
                            if( Master.ReadProfile(
                                (byte)1,
                                (byte)1, ref index, out profile ) )
                            {
                                bool del = true;
                                // Matching is by ID only, as in the system pass.
                                foreach( Mx5BL3Profile Profile in Profiles )
                                {
                                    if( Profile.ID == profile.ID )
                                    {
                                        del = false;
                                        break;
                                    }
                                }

                                if( del )
                                {
                                    if( !DelAppProfile( Master, profile.ID ) )
                                    {
                                        return false;
                                    }
                                    // The next profile moved down into this index.
                                    index--;
                                    profileCount--;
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
                        return false;
                    }
                }

                foreach( Mx5BL3Profile Profile in Profiles )
                {
                    Mx5BL3Profile mx5Profile = GetAppProfile(
                        Master, Profile.ID );
                    if( mx5Profile == null
                        || !Enumerable.SequenceEqual( Profile.GetBytes( ),
                        mx5Profile.GetBytes( ) 
                        ) )
                    {
                        // SetAppProfile verifies by readback, so a write that reads back
                        // differently stops the sync with false.
                        if( !SetAppProfile( Master, Profile ) )
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Profiles are packed back to back, and each one's byte length gives the start of the
        /// next. A profile that serializes to zero length would stop the offset from advancing.
        /// </summary>
        public static List<Mx5BL3Profile> GetProfiles( byte[] file )
        {
            if( file != null )
            {
                // An empty array skips the loop and gives an empty list, while a null array gives
                // null.
                List<Mx5BL3Profile> retVal = new List<Mx5BL3Profile>( );
                int offset = 0;
                while( offset < file.Length )
                {
                    // A constructor never returns null, so the null branch cannot be taken. Bad
                    // data surfaces as whatever the constructor throws.
                    Mx5BL3Profile profile = new Mx5BL3Profile( file, offset );
                    if( profile != null )
                    {
                        retVal.Add( profile );
                        // For example, profiles of 10 and 14 bytes in a 24-byte file are read at
                        // offsets 0 and 10, and the loop ends at 24.
                        offset += profile.GetBytes( ).Length;
                    }
                    else
                    {
                        return null;
                    }
                }

                return retVal;
            }
            return null;
        }

        public static Mx5BL3Profile GetProfile( byte[] file, UInt16 Id )
        {
            if( file != null )
            {
                int offset = 0;
                while( offset < file.Length )
                {
                    // Parsing goes profile by profile from offset 0, so a match returns before the
                    // later bytes are parsed.
                    Mx5BL3Profile mx5Profile = new Mx5BL3Profile( file, offset );
                    if( mx5Profile != null )
                    {
                        // When ids repeat, the first in file order wins.
                        if( mx5Profile.ID == Id )
                        {
                            return mx5Profile;
                        }
                        offset += mx5Profile.GetBytes( ).Length;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        public static Mx5BL3Profile GetProfile( List<Mx5BL3Profile> Profiles, UInt16 Id )
        {
            if( Profiles != null )
            {
                foreach( Mx5BL3Profile profile in Profiles )
                {
                    // The first match in list order is returned, and null comes back when there is
                    // none or the list is null.
                    if( profile.ID == Id )
                    {
                        return profile;
                    }
                }
            }
            return null;
        }

        //0: SysProfiles
        //1: AppProfiles
        private static byte[] GetProfileFile( Mx5Bl3Master Master, byte file )
        {
            // This stays null if the count read fails or the count is 0, so callers get null
            // rather than an empty array.
            byte[] file_buffer = null;

            UInt16 profileCount = 0;
            Mx5BL3Profile Profile = null;
            if( Master.ReadProfile( file, 
                (byte)0, ref profileCount, out Profile ) )
            {
                for( UInt16 index = 0; index < profileCount; index++ )
                {
                    // A failed read at one index is skipped without error, so the result can lack
                    // profiles and still be returned.
                    if(Master.ReadProfile( 
                        file, (byte)1, ref index, out Profile )
                        )
                    {
                        // The first profile's array from GetBytes becomes the buffer itself
                        // without being copied.
                        byte[] profile_buffer = Profile.GetBytes( );
                        if( file_buffer == null )
                        {
                            file_buffer = profile_buffer;
                        }
                        else
                        {
                            // Each append allocates a new array and copies both parts, so n
                            // profiles copy the growing buffer n-1 times.
                            byte[] new_buffer = new byte[ file_buffer.Length + profile_buffer.Length ];
                            Array.Copy( file_buffer, new_buffer, file_buffer.Length );
                            Array.Copy( profile_buffer, 0, new_buffer,
                                file_buffer.Length, profile_buffer.Length );
                            file_buffer = new_buffer;
                        }
                    }
                }
            }

            return file_buffer;
        }

        public static void Jmp2Bl3( Mx5Bl3Master Master )
        {
            // A new downloader wraps the master and sends GetInfo, and its bool result is dropped,
            // so a failure goes unnoticed.
            Mx5Bl3FmdDl fmdDl = new Mx5Bl3FmdDl( Master );
            fmdDl.GetInfo( );
        }

        /// <summary>
        /// Returns the GetInfo response with its 3-byte header removed.
        /// </summary>
        public static byte[] GetFlashInfo( Mx5Bl3Master Master )
        {
            Mx5Bl3FmdDl fmdDl = new Mx5Bl3FmdDl( Master );
            // The downloader is built on Master, and its reply is read from Master.RESPONSE once
            // GetInfo succeeds.
            if( fmdDl.GetInfo( ) )
            {
                // For example, a 20-byte reply yields 17 bytes of info.
                byte[] info = new byte[ Master.RESPONSE.Length - 3 ];
                Array.Copy( Master.RESPONSE, 3, info, 0, info.Length );
                return info;
            }
            return null;
        }

        /// <summary>
        /// The CRC is taken from the last 4 response bytes, read in the host's byte order.
        /// </summary>
        public static bool GetFlashCrc32( Mx5Bl3Master Master, uint Address,
            int Size, out uint Crc32 )
        {
            Mx5Bl3FmdDl fmdDl = new Mx5Bl3FmdDl( Master );
            // The GetInfo overload with an address and size is used here, and its reply ends with
            // the CRC.
            if( fmdDl.GetInfo( Address, Size ) )
            {
                // For example, with a 12-byte reply the CRC is read from offset 8.
                Crc32 = BitConverter.ToUInt32(
                    Master.RESPONSE, Master.RESPONSE.Length - 4
                    );
                return true;
            }
            else
            {
                // The out value has to be set, so 0 is reported on failure, and callers must rely
                // on the bool rather than on this value.
                Crc32 = 0;
                return false;
            }
        }

        public static bool BurnFlash( Mx5Bl3Master Master, uint Address, byte[] Data )
        {
            Mx5Bl3FmdDl fmdDl = new Mx5Bl3FmdDl( Master );
            // Each call builds its own downloader, and the address and data are forwarded
            // unchanged, with its result passed back.
            return fmdDl.BurnFlash( Address, Data );
        }

        public static bool DecryptFlash( Mx5Bl3Master Master, uint Address,
            uint Offset, int Size, Mx5TDesCertificate Cert )
        {
            Mx5Bl3FmdDl fmdDl = new Mx5Bl3FmdDl( Master );
            // The arguments are forwarded unchanged to the downloader's DecryptFlash, in the same
            // kind of thin wrapper as BurnFlash.
            return fmdDl.DecryptFlash( Address, Offset, Size, Cert );
        }

        public static Mx5TDesCertificate GetTDesCertificate( Mx5Bl3Master Master,
            byte key_id, byte[] iv, byte[] key )
        {
            // key_id, iv and key are forwarded to Master.GetCert with no null test on Master.
            return Master.GetCert( key_id, iv, key );
        }

        /// <summary>
        /// Exact, case-sensitive match against the known bootloader VID/PID strings.
        /// </summary>
        public static bool IsBootload( string PidVid )
        {
            // string.Compare treats null as less than any string, so a null PidVid matches none of
            // these and gives false.
            if( string.Compare( PidVid, "09809100" ) == 0 )
            {
                return true;
            }
            if( string.Compare( PidVid, "09809200" ) == 0 )
            {
                return true;
            }
            if( string.Compare( PidVid, "09809300" ) == 0 )
            {
                return true;
            }
            if( string.Compare( PidVid, "09809340" ) == 0 )
            {
                return true;
            }
            if( string.Compare( PidVid, "09809140" ) == 0 )
            {
                return true;
            }

            return false;
        }

        //////////////////////////////
        //
        // Helper Functions
        //
        /////////////////////////////
        public static bool IsHexPrintable( byte hex )
        {
            // 0x20 through 0x7E is the printable ASCII range, from space to tilde.
            if( hex >= 0x20 && hex <= 0x7E )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Non-printable bytes are shown as a blank, e.g. 0x41 gives "A (65)" and 0x05 gives "
        /// (5)".
        /// </summary>
        public static string Hex2String( byte hex )
        {
            string retVal;
            if( IsHexPrintable( hex ) )
            {
                // Convert.ToChar maps the byte to the char with that code, so 0x41 becomes 'A'.
                retVal = Convert.ToChar( hex ).ToString( );
            }
            else
            {
                retVal = " ";
            }
            // The decimal value is appended in parentheses after the char or blank.
            retVal += " (" + hex.ToString( ) + ")";
            return retVal;
        }

        //
        // string_ = " (NN)"
        //
        public static byte String2Hex( string str )
        {
            if( str == null )
            {
                return 0;
            }
            // Strings shorter than 4 chars give 0, which cannot be told apart from a parsed value
            // of 0.
            if( str.Length < 4 )
            {
                return 0;
            }

            // Substring(3) drops the char, space and "(" of Hex2String's output, so "A (65)"
            // becomes "65)", then "65", then 65.
            string[] ret = str.Substring( 3 ).Split( ')' );
            try
            {
                // byte.Parse throws on non-digits or on values above 255, and the catch rethrows,
                // so bad input reaches the caller as that exception.
                return byte.Parse( ret[ 0 ] );
            }
            catch( Exception e )
            {
                throw e;
            }
        }

        /// <summary>
        /// The packed form is 16 bytes: four 32-bit values in host byte order at offsets 0, 4, 8
        /// and 12.
        /// </summary>
        public struct Mx5LedBeep
        {
            public uint OnTmr;
            public uint OffTmr;
            public uint Count;
            public uint StopState;

            /// <summary>
            /// The constructor only stores the four values without any range check, so every uint
            /// is sent as given.
            /// </summary>
            public Mx5LedBeep( uint OnTmr, uint OffTmr, uint Count, uint StopState )
            {
                this.OnTmr = OnTmr;
                this.OffTmr = OffTmr;
                this.Count = Count;
                this.StopState = StopState;
            }

            public byte[] BYTES
            {
                get
                {
                    // Each read of BYTES builds a new 16-byte array. On a little-endian host,
                    // OnTmr 100 gives bytes 0x64, 0, 0, 0 at offsets 0 to 3.
                    byte[] BYTES = new byte[ 16 ];
                    Array.Copy( BitConverter.GetBytes( OnTmr ), 0, BYTES, 0, 4 );
                    Array.Copy( BitConverter.GetBytes( OffTmr ), 0, BYTES, 4, 4 );
                    Array.Copy( BitConverter.GetBytes( Count ), 0, BYTES, 8, 4 );
                    Array.Copy( BitConverter.GetBytes( StopState ), 0, BYTES, 12, 4 );
                    return BYTES;
                }
            }
        }
    }
}
