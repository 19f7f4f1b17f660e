/*
 * Enumerates USB HID interfaces, groups them into devices by their RegId, and keeps the result in
 * Devices for lookup by id. Each enumeration first clears the list, then adds HID interfaces with
 * vendor, product and interface numbers parsed from their id strings, then attaches any VRS
 * interfaces whose RegId matches an existing device. The filtering overloads enumerate afresh and
 * replace Devices with the matching subset, or with null when nothing matches. Later lookups
 * therefore see only that subset until the next enumeration. The static Posh helpers open, read,
 * write and close a channel on one device.
 */
using System;
using System.Collections.Generic;
using Mx5Cpp;

namespace DraveDor
{
    public class Mx5Usb
    {
        /// <summary>
        /// Stays null until an enumeration adds an interface; after enumeration it can be empty
        /// (cleared, nothing found) or null (a filter matched nothing).
        /// </summary>
        private List<Mx5UsbDevice> Devices;
        
        public Mx5Usb()
        {
            Devices = null;
        }
        
        /// <summary>
        /// Returns an opened channel, or null when the device gives no HID interface or opening
        /// fails.
        /// </summary>
        public static Mx5UsbPosh PoshOpen(Mx5UsbDevice Device)
        {
            Mx5UsbHidIf HidIf = (Mx5UsbHidIf)(object)Device.GetPosh();
            
            if(HidIf != null)
            {
                Mx5UsbPosh Posh = new Mx5UsbPosh(HidIf);
                if(Posh.Open())
                {
                        return Posh;
                }
            }
            return null;
        }
        
        public static Byte[] PoshRead(Mx5UsbPosh Posh)
        {
            return Posh.Recv( 500 );
        }
        
        
        public static int PoshWrite(Mx5UsbPosh Posh, Byte[] data)
        {
            return Posh.Send( data );
        }
        
        public static void PoshClose(Mx5UsbPosh Posh)
        {
            Posh.Close();
        }

        /// <summary>
        /// Returns null, not an empty list, when no enumeration has filled Devices.
        /// </summary>
        public List<String> GetIds()
        {
            if (Devices != null)
            {
                List<String> ids = new List<string>();
                foreach (Mx5UsbDevice Device in Devices)
                {
                    ids.Add(Device.RegId);
                }
                return ids;
            }
            return null;
        }

        public String GetDIS(String RegId)
        {
            if (Devices != null)
            {
                Mx5UsbDevice Device = GetDevice(RegId);
                if (Device != null)
                {
                    Mx5UsbHidIf HidIf = (Mx5UsbHidIf)(object)Device.GetPosh();
                    if (HidIf != null)
                    {
                        return HidIf.IfIdStr;
                    }
                }
            }
            return null;
        }

        public Mx5UsbDevice GetDevice(String RegId)
        {
            if (Devices != null)
            {
                foreach (Mx5UsbDevice Device in Devices)
                {
                    if (Device.RegId == RegId)
                    {
                        return Device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Enumerates again on every call, so it also resets Devices to the full unfiltered set.
        /// </summary>
        public Boolean IsAlive(String RegId)
        {
            if (this.GetAllUsbHidDevices() > 0)
            {
                foreach (Mx5UsbDevice Device in Devices)
                {
                    if (Device.RegId == RegId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }



        
        /// <summary>
        /// Returns 0 both when nothing was found and when the list was never created; VRS
        /// interfaces are attached only after at least one HID interface has created the list.
        /// </summary>
        public int GetAllUsbHidDevices()
        {
            List<Mx5UsbHidIf> lstHids = Mx5UsbHid.EnumerateHidIfs();
            
            if( Devices != null )
            {
                Devices.Clear();
            }
            
            if (lstHids != null)
            {
                foreach (Mx5UsbHidIf Hid in lstHids)
                {
                    // For an id string containing mi_01, IfNo becomes 1; without mi_ it is 0.
                    Hid.IfNo = GetIfNum(Hid.IfIdStr);
                    AddIf(Hid);
                }
            }
            
            if (Devices != null)
            {
                AppendAllUsbVrsIfs();
                return Devices.Count;
            }

            return 0;
        }

        /// <summary>
        /// Needs Devices to exist, since a VRS interface is only added to a device already created
        /// from an HID interface.
        /// </summary>
        public void AppendAllUsbVrsIfs()
        {
            if (this.Devices != null)
            {
                List<Mx5UsbVrsIf> lstVrss = Mx5UsbHid.EnumerateVrsIfs();
                if (lstVrss != null)
                {
                    foreach (Mx5UsbVrsIf Vrs in lstVrss)
                    {
                        Vrs.IfNo = GetIfNum(Vrs.IfIdStr);
                        AddIf(Vrs);
                    }
                }
            }
        }
        
        /// <summary>
        /// Enumerates everything first, then keeps only the devices with this vendor id.
        /// </summary>
        public int GetAllUsbHidDevices(int Vid)
        {

            if (GetAllUsbHidDevices() > 0)
            {
                List<Mx5UsbDevice> LstVidDevices = null;

                foreach (Mx5UsbDevice Device in Devices)
                {
                    if (Device.Vid == Vid)
                    {
                        if (LstVidDevices == null)
                        {
                            LstVidDevices = new List<Mx5UsbDevice>();
                        }
                        LstVidDevices.Add(Device);
                    }
                }
                
                // Replaces the full list with the subset, or with null when no device matched.
                Devices = LstVidDevices;
                if (Devices != null)
                {
                    return Devices.Count;
                }
            }

            return 0;
        }

        public int GetAllUsbHidDevices(int Vid, int Pid)
        {
            if (GetAllUsbHidDevices() > 0)
            {
                List<Mx5UsbDevice> LstVidDevices = null;

                foreach (Mx5UsbDevice Device in Devices)
                {
                    if (Device.Vid == Vid && Device.Pid == Pid)
                    {
                        if (LstVidDevices == null)
                        {
                            LstVidDevices = new List<Mx5UsbDevice>();
                        }
                        LstVidDevices.Add(Device);
                    }
                }
                
                Devices = LstVidDevices;

                if (Devices != null)
                {
                    return Devices.Count;
                }
            }

            return 0;
        } 

        public int GetAllUsbHidDevices(int Vid, int[] Pids)
        {
            if( GetAllUsbHidDevices() > 0 )
            {
                List<Mx5UsbDevice> LstVidDevices = null;
            
                foreach (Mx5UsbDevice Device in Devices)
                { 
                    // Keeps devices with this vendor whose product id is outside the 0x90xx range
                    // and not listed in Pids, so Pids excludes rather than selects; for example,
                    // 0x9012 is always dropped, and 0x1234 is kept unless Pids contains it.
                    if( Device.Vid == Vid && ( Device.Pid & 0xff00 ) != 0x9000 )
                    {
                        Int32 i = 0;
                        for( i = 0; i < Pids.Length; i++ )
                        {
                            if( Device.Pid == Pids[i] )
                            {
                                break;
                            }
                        }
                        
                        // i reaches Pids.Length only when the loop found no match.
                        if( i == Pids.Length )
                        {
                            if (LstVidDevices == null)
                            {
                                LstVidDevices = new List<Mx5UsbDevice>();
                            }
                            LstVidDevices.Add(Device);
                        }
                    }
                }
                Devices = LstVidDevices;
                 
                if (Devices != null)
                {
                    return Devices.Count;
                }
                
            }
            return 0;
        }
        
        public List<Mx5UsbDevice> DEVICES
        {
            get
            {
                return Devices;
            }
        }


        /// <summary>
        /// Adds the interface to the device with the same RegId, or creates a new device whose
        /// vendor and product ids come from this first interface's id string.
        /// </summary>
        private void AddIf(Mx5UsbHidIf If)
        {
            if (Devices == null)
            {
                Devices = new List<Mx5UsbDevice>();
            }

            foreach (Mx5UsbDevice Device in Devices)
            {
                if (Device.RegId == If.RegId)
                {
                    Device.Add(If);
                    return;
                }
            }

            Mx5UsbDevice NewDevice = new Mx5UsbDevice();
            NewDevice.RegId = If.RegId;
            NewDevice.Add(If);
            NewDevice.Vid = GetVid(If.IfIdStr);
            NewDevice.Pid = GetPid(If.IfIdStr);
            Devices.Add(NewDevice);

            return;
        }

        /// <summary>
        /// A VRS interface with no matching device is dropped.
        /// </summary>
        private void AddIf(Mx5UsbVrsIf If)
        {
            foreach (Mx5UsbDevice Device in Devices)
            {
                if (Device.RegId == If.RegId)
                {
                    Device.Add(If);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads four hex digits after vid_, so vid_1a2b gives 0x1A2B, which is 6699; the match is
        /// case-sensitive, and a missing tag gives 0.
        /// </summary>
        private int GetVid(String IfIdStr)
        {
            if (IfIdStr.Contains("vid_"))
            {
                int pos = IfIdStr.IndexOf("vid_");
                String vid = IfIdStr.Substring(pos + 4, 4);
                int valueVid = Convert.ToInt32(vid, 16);
                return valueVid;
            }
            return 0;
        }

        private int GetPid(String IfIdStr)
        {
            if (IfIdStr.Contains("pid_") )
            {
                int pos = IfIdStr.IndexOf("pid_");
                String pid = IfIdStr.Substring(pos + 4, 4);
                int valuePid = Convert.ToInt32(pid, 16);
                return valuePid;
            }
            return 0;
        }

        /// <summary>
        /// Reads two hex digits after mi_, so mi_02 gives 2.
        /// </summary>
        private int GetIfNum(String IfIdStr)
        {
            if (IfIdStr.Contains("mi_") )
            {
                int pos = IfIdStr.IndexOf("mi_");
                String num = IfIdStr.Substring(pos + 3, 2);
                int value = Convert.ToInt32(num, 16);
                return value;
            }
            return 0;
        }
    }
}
