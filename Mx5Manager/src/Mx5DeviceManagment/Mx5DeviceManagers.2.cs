/*
 * Tracks the USB devices DraveDorApi reports and the Mx5DeviceManager instances opened for them,
 * matching devices only by comparing RegId strings. Refresh merges a new device scan into the
 * tracked list, while Open and Close by RegId find the device in that list and delegate to the
 * device overloads. GetDeviceManager looks up opened managers, and both lists can be null while
 * empty.
 */
using System;
using System.Collections.Generic;

using Mx5Cpp;
using DraveDor;

namespace Mx5Manager.Mx5DeviceManagment
{
    public class Mx5DeviceManagers
    {
        /// <summary>
        /// Tracked devices; this can be null, and Refresh sets it to null when a scan returns null.
        /// </summary>
        List<Mx5UsbDevice> Devices;
        List<Mx5DeviceManager> DeviceManagers;
        public Mx5DeviceManagers()
        {
            Devices = DraveDorApi.GetDevices();
            DeviceManagers = null;
        }
        /// <summary>
        /// Returns true when any device appeared or disappeared. New devices are appended and
        /// vanished ones are removed by RegId; a null scan clears the list.
        /// </summary>
        public bool Refresh()
        {
            bool New = false;
            List<Mx5UsbDevice> tmpDevices = DraveDorApi.GetDevices();
            if (tmpDevices != null)
            {
                foreach (Mx5UsbDevice Device in tmpDevices)
                {
                    if (Search(Devices, Device) == null)
                    {
                        Add(ref Devices, Device);
                        New = true;
                    }
                }
                // Iterates over a copy because Remove changes Devices during the loop.
                foreach (Mx5UsbDevice Device in new List<Mx5UsbDevice>(Devices))
                {
                    if (Search(tmpDevices, Device) == null)
                    {
                        Remove(ref Devices, Device);
                        New = true;
                    }
                }
            }
            else if (Devices != null)
            {
                Devices = null;
                New = true;
            }
            return New;
        }
        public List<Mx5UsbDevice> DEVICES
        {
            get { return Devices; }
        }

        public int COUNT
        {
            get
            {
                if (Devices == null) return 0;
                return Devices.Count;
            }
        }

        public bool Open(string RegId)
        {
            if (DEVICES == null)
            {
                return false;
            }
            foreach (Mx5UsbDevice device in DEVICES)
            {
                if (String.Compare(RegId, device.RegId) == 0)
                {
                    return Open(device);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the handle is already open. For PIDs 0x904F to 0x9053, an existing
        /// serial-path manager with the same RegId counts as success without opening again.
        /// Otherwise a new manager is added only if its Open succeeds.
        /// </summary>
        public bool Open(Mx5UsbDevice Device)
        {
            if (Device.GetPosh().IsOpen == true)
            {
                return false;
            }
            
            if (DeviceManagers != null && (Device.Pid >= 0x904F) && (Device.Pid <= 0x9053))
            {
                foreach (Mx5DeviceManager DeviceManager in DeviceManagers)
                {
                    if (DeviceManager.SRLMASTER != null)
                    {
                        if (String.Compare(DeviceManager.DEVICE.RegId, Device.RegId) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
           
            Mx5DeviceManager DeviceManager2 = new Mx5DeviceManager(Device);
            if (DeviceManager2.Open())
            {
                if (DeviceManagers == null)
                {
                    DeviceManagers = new List<Mx5DeviceManager>();
                }
                DeviceManagers.Add(DeviceManager2);
                return true;
            }
            return false;
        }

        public bool Close(string RegId)
        {
            if (DEVICES == null)
            {
                return false;
            }
            foreach (Mx5UsbDevice device in DEVICES)
            {
                if (String.Compare(RegId, device.RegId) == 0)
                {
                    return Close(device);
                }
            }
            return false;
        }

        /// <summary>
        /// Acts only on a device whose handle is open and whose RegId has a manager. Serial-path
        /// managers stay open and listed, yet true is still returned.
        /// </summary>
        public bool Close(Mx5UsbDevice Device)
        {
            if (Device.GetPosh().IsOpen == true)
            {
                foreach (Mx5DeviceManager DeviceManager in DeviceManagers)
                {
                    if (String.Compare(DeviceManager.DEVICE.RegId, Device.RegId) == 0)
                    {
                        if (DeviceManager.SRLMASTER == null)
                        {
                            DeviceManager.Close();
                            // Returning right after Remove keeps the foreach from moving on over
                            // the changed list.
                            DeviceManagers.Remove(DeviceManager);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public Mx5DeviceManager GetDeviceManager(string RegId)
        {
            foreach (Mx5DeviceManager DeviceManager in DeviceManagers)
            {
                if (String.Compare(DeviceManager.DEVICE.RegId, RegId) == 0)
                {
                    return DeviceManager;
                }
            }
            return null;
        }

        public string GetDeviceName(string RegId)
        {
            if (DEVICES != null)
            {
                foreach (Mx5UsbDevice device in DEVICES)
                {
                    if (String.Compare(device.RegId, RegId) == 0)
                    {
                        return device.ToString();
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Returns the list's own entry that matches by RegId, so Remove deletes that entry even
        /// when Device is a different object.
        /// </summary>
        private Mx5UsbDevice Search(List<Mx5UsbDevice> Devices, Mx5UsbDevice Device)
        {
            if (Device != null && Devices != null)
            {
                foreach (Mx5UsbDevice d in Devices)
                {
                    if (String.Compare(d.RegId, Device.RegId) == 0)
                    {
                        return d;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Creates the list on first use and ignores a device whose RegId is already present.
        /// </summary>
        private void Add(ref List<Mx5UsbDevice> Devices, Mx5UsbDevice Device)
        {
            if (Search(Devices, Device) == null)
            {
                if (Devices == null)
                {
                    Devices = new List<Mx5UsbDevice>();
                }
                Devices.Add(Device);
            }
        }
        private void Remove(ref List<Mx5UsbDevice> Devices, Mx5UsbDevice Device)
        {
            Mx5UsbDevice tmpDevice = Search(Devices, Device);
            if (tmpDevice != null)
            {
                Devices.Remove(tmpDevice);
            }
        }
    }
}
