/*
 * Keeps the list of attached USB devices and one manager per opened device, matching everything by
 * RegId. The constructor takes an initial enumeration. Refresh compares a new enumeration against
 * the list, adds newcomers, drops devices no longer reported, and reports whether anything
 * changed. Open creates and stores a Mx5DeviceManager only for a device whose posh is not already
 * open. Close finds that manager by RegId, closes it and removes it.
 */
using System;
using System.Collections.Generic;
using Mx5Cpp;
using DraveDor;
using DraveDor.Mx5Protocol;
using Mx5Manager.Mx5Settings;

namespace Mx5Manager.Mx5DeviceManagment
{
    public class Mx5DeviceManagers
    {
        /// <summary>
        /// Last known device list; null when no device was reported, which COUNT turns into 0.
        /// </summary>
        private List<Mx5UsbDevice> Devices;
        private List<Mx5DeviceManager> DeviceManagers;
        public Mx5DeviceManagers()
        {
            this.Devices = DraveDorApi.GetDevices();
            this.DeviceManagers = null;

        }
        /// <summary>
        /// Matching is by RegId, not object identity, so a stored device object survives a refresh
        /// for as long as its RegId is still reported.
        /// </summary>
        public bool Refresh()
        {
            bool Changed = false;
            List<Mx5UsbDevice> Devices = DraveDorApi.GetDevices();
            if (Devices != null)
            {
                foreach (Mx5UsbDevice Device in Devices)
                {
                    if (Search(this.Devices, Device) == null)
                    {
                        this.Add(ref this.Devices, Device);
                        Changed = true;
                    }
                }
                // Iterates a copy because Remove changes this.Devices, and changing a List<T>
                // while enumerating it throws.
                List<Mx5UsbDevice> Removed = new List<Mx5UsbDevice>(this.Devices);
                foreach (Mx5UsbDevice Device in Removed) {
                    if (Search(Devices, Device) == null) {
                        this.Remove(ref this.Devices, Device);
                        Changed = true;
                    }
                }
            }
            else
            {
                // A null enumeration means no devices, so the list is dropped; this counts as a
                // change only if a list existed before.
                if (this.Devices != null)
                {
                    this.Devices = null;
                    Changed = true;
                }
            }
            return Changed;
        }
        public List<Mx5UsbDevice> DEVICES { get { return this.Devices; } }
        public int COUNT { get { if (this.Devices == null) return 0; return this.Devices.Count; } }
        public bool Open(String RegId)
        {
            if (this.DEVICES == null) return false;
            foreach (Mx5UsbDevice Device in this.DEVICES)
            {
                if (String.Compare(RegId, Device.RegId) == 0)
                {
                    return (Open(Device));
                }
            }
            return false;
        }
        public bool Open(Mx5UsbDevice Device)
        {
            // A device whose posh is already open gets no second manager and returns false; a
            // manager whose Open fails is discarded rather than stored.
            if (!Device.GetPosh().IsOpen)
            {
                Mx5DeviceManager DeviceManager = new Mx5DeviceManager(Device);
                if (DeviceManager.Open())
                {
                    if (this.DeviceManagers == null) this.DeviceManagers = new List<Mx5DeviceManager>();
                    this.DeviceManagers.Add(DeviceManager);
                    return true;
                }
            }
            return false;
        }
        public bool Close(String RegId)
        {
            if (this.DEVICES == null) return false;
            foreach (Mx5UsbDevice Device in this.DEVICES)
            {
                if (String.Compare(RegId, Device.RegId) == 0)
                {
                    return (Close(Device));
                }
            }
            return false;
        }
        public bool Close(Mx5UsbDevice Device)
        {
            if (Device.GetPosh().IsOpen && this.DeviceManagers != null)
            {
                foreach (Mx5DeviceManager DeviceManager in this.DeviceManagers)
                {
                    if (String.Compare(DeviceManager.DEVICE.RegId, Device.RegId) == 0)
                    {
                        DeviceManager.Close();
                        // Returning right after Remove is what keeps this working: continuing the
                        // foreach over the list just modified would throw.
                        this.DeviceManagers.Remove(DeviceManager);
                        return true;
                    }
                }
            }
            return false;
        }
        public Mx5DeviceManager GetDeviceManager(String RegId)
        {
            if (this.DeviceManagers == null) return null;
            foreach (Mx5DeviceManager DeviceManager in this.DeviceManagers)
            {
                if (String.Compare(DeviceManager.DEVICE.RegId, RegId) == 0) return DeviceManager;
            }
            return null;
        }
        public string GetDeviceName(String RegId)
        {
            if (this.DEVICES == null) return null;
            foreach (Mx5UsbDevice Device in this.DEVICES)
            {
                if (String.Compare(Device.RegId, RegId) == 0) return Device.ToString();
            }
            return null;
        }
        private Mx5UsbDevice Search(List<Mx5UsbDevice> Devices, Mx5UsbDevice Device)
        {
            if (Device != null && Devices != null)
            {
                foreach (Mx5UsbDevice d in Devices)
                {
                    if (String.Compare(d.RegId, Device.RegId) == 0) return d;
                }
            }
            return null;
        }
        /// <summary>
        /// Takes the list by ref so a null list can be created here and the caller's field sees it;
        /// a device whose RegId is already present is not added again.
        /// </summary>
        private void Add(ref List<Mx5UsbDevice> Devices, Mx5UsbDevice Device)
        {
            Mx5UsbDevice MatchedDevice = this.Search(Devices, Device);
            if (MatchedDevice == null)
            {
                if (Devices == null) Devices = new List<Mx5UsbDevice>();
                Devices.Add(Device);
            }
        }
        private void Remove(ref List<Mx5UsbDevice> Devices, Mx5UsbDevice Device) {
            Mx5UsbDevice MatchedDevice = this.Search(Devices, Device);
            if (MatchedDevice != null)
            {
                Devices.Remove(MatchedDevice);
            }
        }
   }

}
