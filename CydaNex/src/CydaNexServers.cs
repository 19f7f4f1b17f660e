/*
 * Connects the CLI layer to one shared Mx5DeviceManagers instance. It lists USB devices and units,
 * opens and closes sessions on each device, writes group IDs, and reads system and application
 * settings files. Methods that take a device open it by registration ID, do their work and close
 * it again. Connect and the client-based overloads leave the session open, so every Connect must
 * be paired with a Disconnect. Units come from a fresh Mx5Units scan rather than from the shared
 * managers.
 */
using System;
using System.Collections.Generic;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using Mx5Manager.Mx5DeviceManagment;
using Mx5Manager.Mx5UnitManagement;
using Mx5Cpp;
using CydaNex.CydaNexService;

namespace CydaNex
{
    public class CydaNexServers
    {
        /// <summary>
        /// Every instance method uses this. Refresh rebuilds its DEVICES list, and Open and Close
        /// are called with a device's registration ID.
        /// </summary>
        private Mx5DeviceManagers DeviceManagers;

        // Constructors...

        public CydaNexServers()
        {
            DeviceManagers = new Mx5DeviceManagers();
        }

        // COnnections...

        public List<CydaNexDevice> LookupDevices()
        {
            // Refresh runs first so the list matches the hardware connected now. A null DEVICES
            // gives a null result, while an empty DEVICES gives an empty list.
            DeviceManagers.Refresh();
            if (DeviceManagers.DEVICES != null)
            {
                List<CydaNexDevice> CliDevices = new List<CydaNexDevice>();
                foreach (Mx5UsbDevice Device in DeviceManagers.DEVICES)
                {
                    CydaNexDevice CliDevice = new CydaNexDevice(Device.RegId);
                    // Each half is four upper-case hex digits, so Vid 0x04D8 and Pid 0x0001 give
                    // "04D80001". CydaNexUnit later parses this string back with base 16.
                    CliDevice.VIDPID = Device.Vid.ToString("X4") + Device.Pid.ToString("X4");
                    CliDevices.Add(CliDevice);
                }
                return CliDevices;
            }
            return null;
        }

        /// <summary>
        /// Finds a device by serial number. It briefly opens each device, reads SN from the session
        /// and closes the device before comparing. The first exact, case-sensitive match is
        /// returned with only its ID and SN set. The result is null if nothing matches or nothing
        /// opens.
        /// </summary>
        public CydaNexDevice LookupDevice(string sn)
        {
            CydaNexDevice CliDevice = null;

            // Refresh all device managers...
            DeviceManagers.Refresh();
            if (DeviceManagers.DEVICES != null)
            {
                foreach (Mx5UsbDevice Device in DeviceManagers.DEVICES)
                {
                    CydaNexServer CliServer = Connect(Device.RegId);
                    if (CliServer != null)
                    {
                        String SN = CliServer.SN;
                        // The session is closed before the comparison, so no device is left open
                        // by this scan whether it matches or not.
                        Disconnect(Device.RegId);

                        if (SN != null)
                        {
                            if (String.Compare(sn, SN) == 0)
                            {
                                CliDevice = new CydaNexDevice(Device.RegId);
                                CliDevice.SN = SN;
                                break;
                            }
                        }
                    }
                }
            }
            return CliDevice;
        }

        public String GetDeviceName(String RegId)
        {
            return DeviceManagers.GetDeviceName(RegId);
        }

        /// <summary>
        /// Returns a server over the opened device manager, or null if Open fails. The session
        /// stays open until Disconnect is called with the same RegId.
        /// </summary>
        public CydaNexServer Connect(String RegId)
        {
            // Open device manger...
            if (DeviceManagers.Open(RegId))
            {
                return new CydaNexServer(DeviceManagers.GetDeviceManager(RegId)); ;
            }
            return null;
        }

        public bool Disconnect(String RegId)
        {
            return DeviceManagers.Close(RegId);
        }

        /// <summary>
        /// Writes one random four-byte group ID to every device of every given unit, opening and
        /// closing each device around the write. Only devices that open are collected into the
        /// returned unit. A device that fails to open keeps its old group ID, and the result is
        /// null if no device opens.
        /// </summary>
        public CydaNexUnit GroupUnits(List<CydaNexUnit> CliUnits)
        {
            // Contruct group ID...
            Byte[] GroupId = new Byte[4];
            System.Random Rnd = new System.Random();
            Rnd.NextBytes(GroupId);

            // Compile CliUnit members...
            CydaNexUnit UnifiedUnit = null;
            foreach (CydaNexUnit CliUnit in CliUnits)
            {
                foreach(CydaNexDevice CliDevice in CliUnit.CLIDEVICES)
                {
                    if(DeviceManagers.Open(CliDevice.ID))
                    {
                        Mx5DeviceManager DeviceManager = DeviceManagers.GetDeviceManager(CliDevice.ID);
                        DeviceManager.UpdateGroupId(GroupId);
                        DeviceManagers.Close(CliDevice.ID);

                        if(UnifiedUnit == null)
                        {
                            UnifiedUnit = new CydaNexUnit();
                        }
                        UnifiedUnit.Add(CliDevice);
                    }
                }
            }
            return UnifiedUnit;
        }

        /// <summary>
        /// Writes the group ID held by a new four-byte array to each device. It returns one
        /// single-device unit per device that opened, in the unit's order, or null if none opened.
        /// </summary>
        public List<CydaNexUnit> UngroupUnit(CydaNexUnit CliUnit)
        {
            List<CydaNexUnit> CliUnits = null;
            foreach(CydaNexDevice CliDevice in CliUnit.CLIDEVICES)
            {
                // Open the device manager ...
                if (DeviceManagers.Open(CliDevice.ID))
                {
                    Mx5DeviceManager DeviceManager = DeviceManagers.GetDeviceManager(CliDevice.ID);
                    DeviceManager.UpdateGroupId(new Byte[4]);
                    DeviceManagers.Close(CliDevice.ID);

                    if(CliUnits == null)
                    {
                        CliUnits = new List<CydaNexUnit>();
                    }
                    CydaNexUnit NewCliUnit = new CydaNexUnit();
                    NewCliUnit.Add(CliDevice);
                    CliUnits.Add(NewCliUnit);
                }
            }
            return CliUnits;
        }

        // Acess to information and settings...

        public Byte[] GetSysSettingsFile(CydaNexDevice CliDevice)
        {
            // Opens the device only for this read and closes it afterwards, even if no manager is
            // found. The result is null if Open fails or no manager exists.
            Byte[] SettingsFile = null;
            if (DeviceManagers.Open(CliDevice.ID))
            {
                Mx5DeviceManager DeviceManager = DeviceManagers.GetDeviceManager(CliDevice.ID);
                if(DeviceManager != null)
                {
                    // Retrieve flash image...
                    SettingsFile = DeviceManager.RetrieveSysFile();
                }
                DeviceManagers.Close(CliDevice.ID);
            }
            return SettingsFile;
        }

        public bool SetSysSettingsFile(CydaNexDevice CliDevice, Byte[] SettingsFile)
        {
            return false;
        }

        public Byte[] GetAppSettingsFile(CydaNexDevice CliDevice)
        {
            // Follows the same open, read and close steps as the system-file read, but reads
            // through RetrieveAppFile.
            Byte[] SettingsFile = null;
            if (DeviceManagers.Open(CliDevice.ID))
            {
                Mx5DeviceManager DeviceManager = DeviceManagers.GetDeviceManager(CliDevice.ID);
                if (DeviceManager != null)
                {
                    // Retrieve flash image...
                    SettingsFile = DeviceManager.RetrieveAppFile();
                }
                DeviceManagers.Close(CliDevice.ID);
            }
            return SettingsFile;
        }

        public bool SetAppSettings(CydaNexDevice CliDevice, Byte[] SettingsFile)
        {
            return false;
        }

        public Byte[] GetSysSettingsFile(CydaNexClient CliClient)
        {
            // Unlike the device overload, this one neither opens nor closes. It reads through the
            // session the client already holds, opened by Connect, and returns null if no manager
            // is found for the client's ID.
            Byte[] SettingsFile = null;
            {
                Mx5DeviceManager DeviceManager = DeviceManagers.GetDeviceManager(CliClient.ID);
                if (DeviceManager != null)
                {
                    // Retrieve flash image...
                    SettingsFile = DeviceManager.RetrieveSysFile();
                }
            }
            return SettingsFile;
        }

        public bool SetSysSettingsFile(CydaNexClient CliClient, Byte[] SettingsFile)
        {
            return false;
        }

        public Byte[] GetAppSettingsFile(CydaNexClient CliClient)
        {
            // Reads the application file through the client's existing session, with no open or
            // close.
            Byte[] SettingsFile = null;
            {
                Mx5DeviceManager DeviceManager = DeviceManagers.GetDeviceManager(CliClient.ID);
                if (DeviceManager != null)
                {
                    // Retrieve flash image...
                    SettingsFile = DeviceManager.RetrieveAppFile();
                }
            }
            return SettingsFile;
        }

        public bool SetAppSettings(CydaNexClient CliClient, Byte[] SettingsFile)
        {
            return false;
        }

        // Static methods...
 
        public static List<CydaNexUnit> LookupCliUnits()
        {
            // Create empty unit list...
            List<CydaNexUnit> CliUnits = null;

            // Scan for units...
            Mx5Units Units = new Mx5Units();
            // Each Mx5Unit becomes a CydaNexUnit whose devices get their HWID, SN and VIDPID set
            // from the unit's USB devices. The method works only from this scan and not from
            // DeviceManagers, so it needs no instance.
            if ((Units != null) && (Units.UNITS != null))
            {
                foreach (Mx5Unit Unit in Units.UNITS)
                {
                    // Preform a translation of Mx5Manager.Mx5UnitManagement.Mx5Unit to CydaNex.CydaNexUnit and add connect to all 
                    // available server managers...
                    CydaNexUnit CliUnit = null;
                    foreach (Mx5UsbDevice Device in Unit.DEVICES)
                    {
                        // Construct a device ...
                        CydaNexDevice CliDevice = new CydaNexDevice(Device.RegId);
                        if (CliDevice != null)
                        {
                            CliDevice.HWID = Device.HwId;
                            CliDevice.SN = Device.SN;
                            CliDevice.VIDPID = Device.Vid.ToString("X4") + Device.Pid.ToString("X4");

                            if (CliUnit == null)
                            {
                                CliUnit = new CydaNexUnit();
                            }
                            CliUnit.Add(CliDevice);
                        }
                    }

                    // A unit with no devices yields no CliUnit and is skipped. The method returns
                    // null, not an empty list, when no unit has devices.
                    if (CliUnit != null)
                    {
                        if (CliUnits == null)
                        {
                            CliUnits = new List<CydaNexUnit>();
                        }
                        CliUnits.Add(CliUnit);
                    }
                }
            }
            return CliUnits;
        }
    }
}
