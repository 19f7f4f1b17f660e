/*
 * Finds USB hubs and USB devices through the Mx5Cpp layer, and provides static helpers that open,
 * read, write and close bulk (Posh) and channel connections on a device. Enumeration lists HID
 * interfaces first and then VRS interfaces. AddIf merges interfaces that share a RegId into one
 * Mx5UsbDevice, whose Vid and Pid are parsed from its first interface's id string. The Devices and
 * Hubs lists are shared state for the instance methods. The filtering overloads re-enumerate and
 * then replace Devices, and IsAlive also re-enumerates, which discards an earlier filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraveDor {
    public class Mx5Usb {
        //
        // USB Hub
        //
        List<Mx5Cpp.Mx5Hub> Hubs;


        //
        // USB HID Device
        //
        List<Mx5Cpp.Mx5UsbDevice> Devices;


        /// <summary>
        /// Null means not yet enumerated. In that state GetIds, GetDIS and GetDevice return null
        /// rather than an empty result.
        /// </summary>
        public Mx5Usb ( ) {
            Devices = null;
            Hubs = null;
        }

        //
        // USB Bulk Communications
        //
        public static Mx5Cpp.Mx5UsbPosh PoshOpen ( Mx5Cpp.Mx5UsbDevice Device ) {
            // A null interface from GetPosh makes the method return null.
            Mx5Cpp.Mx5UsbIf If = Device.GetPosh( );

            if( If != null ) {
                Mx5Cpp.Mx5UsbPosh Posh;
                // Type 1 marks a VRS interface. Its Posh object is returned without Open being
                // called, unlike in the HID branch.
                if( If.Type == 1 ) {
                    Posh = new Mx5Cpp.Mx5UsbPosh( (Mx5Cpp.Mx5UsbVrsIf) If );
                    return Posh;
                }
                else {
                    Posh = new Mx5Cpp.Mx5UsbPosh( (Mx5Cpp.Mx5UsbHidIf) If );
                    // For a HID interface, Open is tried, and if it returns false it is tried once
                    // more. If both attempts fail, the object is dropped and null is returned.
                    if( Posh.Open( ) ) {
                        return Posh;                        
                    }
                    if( Posh.Open( ) ) {
                        return Posh;
                    }
                }
            }
            return null;
        }

        public static byte[] PoshRead ( Mx5Cpp.Mx5UsbPosh Posh ) {
            // Every read passes a fixed 500 to Recv and returns its result unchanged.
            return Posh.Recv( 500 );
        }

        public static int PoshWrite ( Mx5Cpp.Mx5UsbPosh Posh, byte[] data ) {
            return Posh.Send( data );
        }

        public static void PoshClose ( Mx5Cpp.Mx5UsbPosh Posh ) {
            Posh.Close( );
        }

        public List<string> GetIds ( ) {
            // This is null before any enumeration, and an empty list after an enumeration that
            // found nothing. Ids come back in Devices order.
            if( Devices != null ) {
                List<string> Ids = new List<string>( );
                foreach( Mx5Cpp.Mx5UsbDevice Device in Devices ) {
                    Ids.Add( Device.RegId );
                }

                return Ids;
            }

            return null;
        }

        public string GetDIS ( string RegId ) {
            if( Devices != null ) {
                Mx5Cpp.Mx5UsbDevice Device = GetDevice( RegId );
                if( Device != null ) {
                    Mx5Cpp.Mx5UsbIf PoshIf = Device.GetPosh( );
                    // A VRS interface reports its own id string. Anything else is cast to the HID
                    // type, and a null interface passes through the cast as null, so the method
                    // returns null.
                    if( PoshIf != null && PoshIf.Type == 1 ) {
                        return ( (Mx5Cpp.Mx5UsbVrsIf) PoshIf ).IfIdStr;
                    }
                    Mx5Cpp.Mx5UsbHidIf HidIf = (Mx5Cpp.Mx5UsbHidIf) PoshIf;
                    if( HidIf != null ) {
                        return HidIf.IfIdStr;
                    }
                }
            }

            return null;
        }

        public Mx5Cpp.Mx5UsbDevice GetDevice ( string RegId ) {
            if( Devices != null ) {
                foreach( Mx5Cpp.Mx5UsbDevice Device in Devices ) {
                    // The match is an exact, case-sensitive string comparison, and the first
                    // device with that RegId is returned.
                    if( Device.RegId == RegId ) {
                        return Device;
                    }
                }
            }

            return null;
        }

        public bool IsAlive ( string RegId ) {
            // This re-enumerates through the unfiltered overload. Afterwards Devices holds every
            // device, and any earlier VID or PID filter is lost.
            if( GetAllUsbHidDevices( ) > 0 ) {
                foreach( Mx5Cpp.Mx5UsbDevice Device in Devices ) {
                    if( Device.RegId == RegId ) {
                        return true;
                    }
                }
            }
            return false;
        }

        //
        // USB Hub enumerate
        //
        public int GetAllUsbHubs ( ) {
            if( Hubs != null ) {
                // Clear empties the previous list object itself, so a list obtained earlier
                // through HUBS is emptied rather than left holding old hubs.
                Hubs.Clear( );
            }
            Hubs = Mx5Cpp.Mx5Hub.EnumerateHubs( );

            if( Hubs != null ) {
                return Hubs.Count( );
            }

            return 0;
        }

        public List<Mx5Cpp.Mx5Hub> HUBS {
            get { return Hubs; }
        }

        //
        // USB Device enumerate
        // Mx5UsbDevices <--- Mx5UsbDevice <--- Mx5UsbIf 
        //
        public int GetAllUsbHidDevices ( ) {
            List<Mx5Cpp.Mx5UsbHidIf> HidIfs = Mx5Cpp.Mx5UsbHid.EnumerateHidIfs( );

            if( Devices != null ) {
                // The existing list is cleared and refilled in place, so a reference taken earlier
                // from DEVICES sees the new contents.
                Devices.Clear( );
            }

            if( HidIfs != null ) {
                foreach( Mx5Cpp.Mx5UsbHidIf If in HidIfs ) {
                    // The interface number comes from the mi_ part of the id string. An id without
                    // one gets 0.
                    If.IfNo = GetIfNum( If.IfIdStr );
                    AddIf( If );
                }
            }

            if( Devices == null ) {
                Devices = new List<Mx5Cpp.Mx5UsbDevice>( );
            }

            if( Devices != null ) {
                // VRS interfaces are added after the HID ones, so a VRS interface whose RegId
                // matches a HID device joins that device instead of creating a new one.
                AppendAllUsbVrsIfs( );
                // This counts devices grouped by RegId, not interfaces.
                return Devices.Count;
            }

            return 0;
        }

        public void AppendAllUsbVrsIfs ( ) {
            if( Devices != null ) {
                List<Mx5Cpp.Mx5UsbVrsIf> VrsIfs = Mx5Cpp.Mx5UsbHid.EnumerateVrsIfs( );
                if( VrsIfs != null ) {
                    foreach( Mx5Cpp.Mx5UsbVrsIf If in VrsIfs ) {
                        If.IfNo = GetIfNum( If.IfIdStr );
                        AddIf( If );
                    }
                }
            }
        }

        public int GetAllUsbHidDevices ( int Vid ) {
            if( GetAllUsbHidDevices( ) > 0 ) {
                List<Mx5Cpp.Mx5UsbDevice> NewDevices = null;
                foreach( Mx5Cpp.Mx5UsbDevice Device in Devices ) {
                    if( Device.Vid == Vid ) {
                        if( NewDevices == null ) {
                            NewDevices = new List<Mx5Cpp.Mx5UsbDevice>( );
                        }
                        NewDevices.Add( Device );
                    }
                }
                // When no device matches, Devices becomes null rather than empty, so GetIds and
                // GetDevice then act as if nothing had been enumerated.
                Devices = NewDevices;

                if( Devices != null ) {
                    return Devices.Count;
                }
            }
            return 0;
        }

        public int GetAllUsbHidDevices ( int Vid, int Pid ) {
            if( GetAllUsbHidDevices( ) > 0 ) {
                List<Mx5Cpp.Mx5UsbDevice> NewDevices = null;
                foreach( Mx5Cpp.Mx5UsbDevice Device in Devices ) {
                    if( Device.Vid == Vid && Device.Pid == Pid ) {
                        if( NewDevices == null ) {
                            NewDevices = new List<Mx5Cpp.Mx5UsbDevice>( );
                        }
                        NewDevices.Add( Device );
                    }
                }
                Devices = NewDevices;

                if( Devices != null ) {
                    return Devices.Count;
                }
            }
            return 0;
        }

        public int GetAllUsbHidDevices ( int Vid, int[] Pids ) {
            if( GetAllUsbHidDevices( ) > 0 ) {
                List<Mx5Cpp.Mx5UsbDevice> NewDevices = null;
                foreach( Mx5Cpp.Mx5UsbDevice Device in Devices ) {

                    // Pids is an exclusion list. A device is kept when its Vid matches, its Pid
                    // lies outside 0x9000-0x90FF, and its Pid is not in Pids. With Pids {0x1234},
                    // devices with Pid 0x1234 or 0x9001 are dropped and one with 0x1235 is kept.
                    if( Device.Vid == Vid && ( Device.Pid & 0xFF00 ) != 0x9000 ) {
                        int i;
                        for( i = 0; i < Pids.Length; i++ ) {
                            if( Device.Pid == Pids[ i ] ) {
                                break;
                            }
                        }
                        // i equals Pids.Length only when the loop ran to the end without a break,
                        // meaning the Pid was not found. An empty Pids keeps every device that
                        // passed the first test.
                        if( i == Pids.Length ) {
                            if( NewDevices == null ) {
                                NewDevices = new List<Mx5Cpp.Mx5UsbDevice>( );
                            }
                            NewDevices.Add( Device );
                        }
                    }
                }
                Devices = NewDevices;

                if( Devices != null ) {
                    return Devices.Count;
                }

            }
            return 0;
        }
        
        /// <summary>
        /// This returns the live list, which later enumerations clear, refill or replace.
        /// </summary>
        public List<Mx5Cpp.Mx5UsbDevice> DEVICES {
            get { return Devices; }
        }

        //
        // 新規デバイスの追加
        //
        void AddIf ( Mx5Cpp.Mx5UsbHidIf If ) {
            if( Devices == null ) {
                Devices = new List<Mx5Cpp.Mx5UsbDevice>( );
            }

            // Interfaces with the same RegId are merged into one device. Vid and Pid are set only
            // when the device is first created, from the first interface seen for that RegId.
            foreach( Mx5Cpp.Mx5UsbDevice Device in Devices ) {
                if( Device.RegId == If.RegId ) {
                    Device.Add( If );
                    return;
                }
            }

            Mx5Cpp.Mx5UsbDevice NewDevice = new Mx5Cpp.Mx5UsbDevice( );
            NewDevice.RegId = If.RegId;
            NewDevice.Add( If );
            NewDevice.Vid = GetVid( If.IfIdStr );
            NewDevice.Pid = GetPid( If.IfIdStr );
            Devices.Add( NewDevice );

        }
        void AddIf ( Mx5Cpp.Mx5UsbVrsIf If ) {
            // Unlike the HID overload, this one does not create Devices and iterates it directly,
            // which is why AppendAllUsbVrsIfs checks for null first.
            foreach( Mx5Cpp.Mx5UsbDevice Device in Devices ) {
                if( Device.RegId == If.RegId ) {
                    Device.Add( If );
                    return;
                }
            }

            Mx5Cpp.Mx5UsbDevice NewDevice = new Mx5Cpp.Mx5UsbDevice( );
            NewDevice.RegId = If.RegId;
            NewDevice.Add( If );
            NewDevice.Vid = GetVid( If.IfIdStr );
            NewDevice.Pid = GetPid( If.IfIdStr );
            Devices.Add( NewDevice );

        }


        int GetVid ( string IfIdStr ) {
            // The four characters after the first "vid_" are read as hex, so an id containing
            // "vid_04d8" gives 0x04D8, which is 1240. The search is case-sensitive, so "VID_" is
            // not found and gives 0. Fewer than four characters after the tag, or non-hex text,
            // makes Substring or Convert throw.
            if( IfIdStr.Contains( "vid_" ) ) {
                int i = IfIdStr.IndexOf( "vid_" );
                return Convert.ToInt32( IfIdStr.Substring( i + 4, 4 ), 16 );
            }
            return 0;
        }
        int GetPid ( string IfIdStr ) {
            if( IfIdStr.Contains( "pid_" ) ) {
                int i = IfIdStr.IndexOf( "pid_" );
                return Convert.ToInt32( IfIdStr.Substring( i + 4, 4 ), 16 );
            }
            return 0;
        }

        int GetIfNum ( string IfIdStr ) {
            // The two hex characters after "mi_" give the interface number, so "mi_02" gives 2. A
            // missing tag gives 0, the same as "mi_00".
            if( IfIdStr.Contains( "mi_" ) ) {
                int i = IfIdStr.IndexOf( "mi_" );
                return Convert.ToInt32( IfIdStr.Substring( i + 3, 2 ), 16 );
            }
            return 0;
        }

        //
        // USB Virtual Serial
        //
        public static List<Mx5Cpp.Mx5UsbChannel> ChannelOpen ( Mx5Cpp.Mx5UsbDevice Device, int port ) {
            // A null interface list from GetChannel makes this method return null.
            List<Mx5Cpp.Mx5UsbIf> If = Device.GetChannel( port );

            if( If != null ) {
                List<Mx5Cpp.Mx5UsbChannel> Channels = new List<Mx5Cpp.Mx5UsbChannel>( );
                Mx5Cpp.Mx5UsbChannel Channel;

                foreach( Mx5Cpp.Mx5UsbIf If0 in If ) {
                    if( If0.Type == 1 ) {
                        Channel = new Mx5Cpp.Mx5UsbChannel( (Mx5Cpp.Mx5UsbVrsIf) If0 );
                    }
                    else {
                        Channel = new Mx5Cpp.Mx5UsbChannel( (Mx5Cpp.Mx5UsbHidIf) If0 );
                    }
                    // Unlike PoshOpen, every interface is opened here, VRS included. Any interface
                    // that fails to open is left out, so the returned list can be empty.
                    if( Channel.Open( ) ) {
                        Channels.Add( Channel );
                    }
                }
                return Channels;
            }
            return null;
        }

        public static byte[] ChannelRead ( Mx5Cpp.Mx5UsbChannel Channel ) {
            // Reads use the same fixed 500 as PoshRead.
            return Channel.Recv( 500 );
        }

        public static int ChannelWrite ( Mx5Cpp.Mx5UsbChannel Channel, byte[] data ) {
            return Channel.Send( data );
        }

        public static void ChannelClose ( Mx5Cpp.Mx5UsbChannel Channel ) {
            Channel.Close( );
        }
    }
}
