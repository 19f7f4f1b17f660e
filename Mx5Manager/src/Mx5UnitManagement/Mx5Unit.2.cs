/*
 * Groups USB devices that report the same group id into one unit. A device's key is read by
 * opening it through Mx5DeviceManager and calling RetrieveGroupId; if the device fails to open,
 * its key is null. Add accepts a device only when CanGroup allows it, and adopts the new key if
 * the unit had none. The device constructor adds its device without any check, even when the key
 * is null. AddWithoutCanGroupCheck also skips the check and leaves the key untouched.
 */
using System;
using System.Collections.Generic;
using Mx5Cpp;
using DraveDor;
using Mx5Manager.Mx5DeviceManagment;

namespace Mx5Manager.Mx5UnitManagement
{
    public class Mx5Unit
    {
        private Mx5UnitKey Key;
        private List<Mx5UsbDevice> Devices;

        public Mx5Unit()
        {
            Key = null;
            Devices = null;
        }

        public Mx5Unit(Mx5UnitKey Key)
        {
            this.Key = Key;
            Devices = null;
        }

        public Mx5Unit(Mx5UsbDevice Device)
        {
            // The key may be null here if the device could not be opened.
            Key = Mx5Unit.GetUnitKey(Device);
            Devices = new List<Mx5UsbDevice>();
            Devices.Add(Device);
        }

        public Mx5UnitKey KEY
        {
            get { return Key; }
        }

        public List<Mx5UsbDevice> DEVICES
        {
            get { return Devices; }
        }

        /// <summary>
        /// Does not read the device's key, so the unit key is unchanged.
        /// </summary>
        public void AddWithoutCanGroupCheck(Mx5UsbDevice Device)
        {
            if (Devices == null)
            {
                Devices = new List<Mx5UsbDevice>();
            }
            Devices.Add(Device);
        }

        /// <summary>
        /// Opens the device on every call to read its group id, even when the result is then
        /// refused.
        /// </summary>
        public Boolean Add(Mx5UsbDevice Device)
        {
            Mx5UnitKey NewKey = GetUnitKey(Device);
            if (Mx5Unit.CanGroup(Key, NewKey))
            {
                if (Key == null)
                {
                    // A keyless unit takes the key of the first device it accepts.
                    Key = NewKey;
                }
                if (Devices == null)
                {
                    Devices = new List<Mx5UsbDevice>();
                }
                Devices.Add(Device);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the first element equal to Device; nothing happens if it is absent.
        /// </summary>
        public void Remove(Mx5UsbDevice Device)
        {
            if (Devices != null)
            {
                Devices.Remove(Device);
            }
        }

        public static Boolean CanGroup(Mx5UnitKey CurKey, Mx5UnitKey NewKey)
        {
            // New key is zero, do not group
            if (NewKey == null) return false;
            if (NewKey.Equal(new Mx5UnitKey(new byte[4]))) return false;

            // current key is zero, allow to group
            if (CurKey == null) return true;

            // Check key
            return CurKey.Equal(NewKey);
        }

        /// <summary>
        /// Opens the device only to read its group id and closes it again; returns null when Open
        /// fails.
        /// </summary>
        public static Mx5UnitKey GetUnitKey(Mx5UsbDevice Device)
        {
            Mx5UnitKey Key = null;
            Mx5DeviceManager Manager = new Mx5DeviceManager(Device);
            if (Manager.Open())
            {
                Key = new Mx5UnitKey(Manager.RetrieveGroupId());
                Manager.Close();
            }
            return Key;
        }
    }
}
