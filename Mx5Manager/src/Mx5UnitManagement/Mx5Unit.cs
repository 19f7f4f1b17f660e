/*
 * Groups USB devices that report the same group id into one unit. The unit's key is read from its
 * first device, and Add reads each further device's id the same way and keeps the device only when
 * CanGroup allows it. So every construction from a device, and every Add, opens that device.
 */
using System.Collections.Generic;

using Mx5Cpp;

namespace Mx5Manager.Mx5UnitManagement
{
    public class Mx5Unit
    {
        private Mx5UnitKey Key;
        private List<Mx5UsbDevice> Devices;

        public Mx5Unit() {
            Key = null;
            Devices = null;
        }

        public Mx5Unit(Mx5UnitKey Key) {
            this.Key = Key;
            this.Devices = null;
        }

        public Mx5Unit(Mx5UsbDevice Device) {
            this.Key = GetUnitKey(Device);
            this.Devices = new List<Mx5UsbDevice>();
            this.Devices.Add(Device);
        }

        public Mx5UnitKey KEY {
            get {
                return this.Key;
            }
        }

        public List<Mx5UsbDevice> DEVICES {
            get {
                return this.Devices;
            }
        }

        public bool Add(Mx5UsbDevice Device) {
            Mx5UnitKey devKey = GetUnitKey(Device);
            if (CanGroup(this.Key, devKey)) {
                if (this.Key == null) {
                    this.Key = devKey;
                }
                if (this.Devices == null) {
                    Devices = new List<Mx5UsbDevice>();
                }
                this.Devices.Add(Device);
                return true;
            }
            return false;
        }

        public void Remove(Mx5UsbDevice Device) {
            if (this.Devices != null) {
                this.Devices.Remove(Device);
            }
        }

        /// <summary>
        /// A null new key, which comes from a device that failed to open, never groups, and neither
        /// does a key equal to four zero bytes. A null unit key accepts any other key; Add then
        /// adopts it.
        /// </summary>
        public static bool CanGroup(Mx5UnitKey CurKey, Mx5UnitKey NewKey) {
            if (NewKey == null || NewKey.Equal(new Mx5UnitKey(new byte[4]))) {
                return false;
            }
            if (CurKey == null) {
                return true;
            }
            return CurKey.Equal(NewKey);
        }

        /// <summary>
        /// Close runs only after a successful Open; a failed Open returns null.
        /// </summary>
        public static Mx5UnitKey GetUnitKey(Mx5UsbDevice Device) {
            Mx5UnitKey Key = null;
            Mx5Manager.Mx5DeviceManagment.Mx5DeviceManager manager = new Mx5Manager.Mx5DeviceManagment.Mx5DeviceManager(Device);
            if (manager.Open()) {
                Key = new Mx5UnitKey(manager.RetrieveGroupId());
                manager.Close();
            }
            return Key;
        }
    }
}
