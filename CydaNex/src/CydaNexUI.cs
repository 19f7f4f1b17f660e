/*
 * Acts as the front end a user interface calls. It forwards device, unit and settings requests to
 * one CydaNexServers and keeps the CydaNexClients list of open sessions. OpenClient connects a
 * device and binds the resulting server to a new client, and CloseClient disconnects that client
 * and drops it. The client-based settings reads therefore work only between those two calls. The
 * static helpers start a command on a client's server, then poll for events and a response until a
 * timeout, and stop the command once a response arrives or time runs out.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CydaNex.CydaNexService;

namespace CydaNex
{
    public class CydaNexUI
    {
        // Objects...

        CydaNexServers CliServers;
        CydaNexClients CliClients;

        // Constructors...

        public CydaNexUI()
        {
            // Init server(s)...
            CliServers = new CydaNexServers();

            // Init client(s)...
            CliClients = new CydaNexClients();
        }

        // Accessor...

        public CydaNexClients GetClients()
        {
            return CliClients;
        }

        public CydaNexClient GetClient(CydaNexDevice CliDevice)
        {
            return GetClient(CliDevice.SN);
        }

        public CydaNexClient GetClient(String SN)
        {
            // Searches the list in order and returns the first client whose SN matches exactly, or
            // null.
            if (CliClients.CLIENTS != null)
            {
                foreach (CydaNexClient Client in CliClients.CLIENTS)
                {
                    if (String.Compare(Client.SN, SN) == 0)
                    {
                        return Client;
                    }
                }
            }
            return null;
        }

        public List<CydaNexDevice> GetDeviceList()
        {
            return CliServers.LookupDevices();
        }

        public List<CydaNexUnit> GetUnitList()
        {
            // Calls the static lookup, so units come from a fresh scan and not through CliServers.
            return CydaNexServers.LookupCliUnits();
        }

        public CydaNexUnit GroupUnits(List<CydaNexUnit> CliUnits)
        {
            return CliServers.GroupUnits(CliUnits);
        }

        public List<CydaNexUnit> UngroupUnit(CydaNexUnit CliUnit)
        {
            return CliServers.UngroupUnit(CliUnit);
        }

        // Accessor...
 
        public Byte[] GetSysSettingsFile(CydaNexDevice CliDevice)
        {
            return CliServers.GetSysSettingsFile(CliDevice);
        }

        public bool SetSysSettingsFile(CydaNexDevice CliDevice, Byte[] SettingsFile)
        {
            return CliServers.SetSysSettingsFile(CliDevice, SettingsFile);
        }

        public Byte[] GetAppSettingsFile(CydaNexDevice CliDevice)
        {
            return CliServers.GetAppSettingsFile(CliDevice);
        }

        public bool SetAppSettingsFile(CydaNexDevice CliDevice, Byte[] SettingsFile)
        {
            return CliServers.SetAppSettings(CliDevice, SettingsFile);
        }

        public Byte[] GetSysSettingsFile(CydaNexClient CliClient)
        {
            return CliServers.GetSysSettingsFile(CliClient);
        }

        public bool SetSysSettingsFile(CydaNexClient CliClient, Byte[] SettingsFile)
        {
            return CliServers.SetSysSettingsFile(CliClient, SettingsFile);
        }

        public Byte[] GetAppSettingsFile(CydaNexClient CliClient)
        {
            return CliServers.GetAppSettingsFile(CliClient);
        }

        public bool SetAppSettingsFile(CydaNexClient CliClient, Byte[] SettingsFile)
        {
            return CliServers.SetAppSettings(CliClient, SettingsFile);
        }

        // Connections...

        public CydaNexClient OpenClient(CydaNexDevice CliDevice)
        {
            // Check to see if client was already inited...
            if (CliClients != null)
            {
                // A device whose SN already belongs to an open client is refused with null; it
                // does not get the existing client back. Each serial number therefore has at most
                // one session, and GetClient is the way to reach an existing one.
                foreach (CydaNexClient Client in CliClients.CLIENTS)
                {
                    if (String.Compare(Client.DEVICE.SN, CliDevice.SN) == 0)
                    {
                        return null;
                    }
                }
            }

            // Create new client...
            CydaNexClient CliClient = new CydaNexClient(CliDevice);
            // The client's ID serves as the registration ID for the session. If Connect fails, the
            // client is discarded without being listed.
            CydaNexServer CliServer = CliServers.Connect(CliClient.ID);

            // Add client to our list of clients if its been inited...
            if (CliServer != null)
            {
                // The client is bound to its server before it is listed and returned, so every
                // listed client has a server for the command helpers.
                CliClient.Bind(CliServer);
                CliClients.Add(CliClient);
                return CliClient;
            }
            return null;
        }

        public void CloseClient(CydaNexDevice CliDevice)
        {
            if (CliClients != null)
            {
                // Only the first client with a matching SN is disconnected and removed. The method
                // returns right after Remove, so the loop never steps again. Nothing happens if no
                // client matches.
                foreach (CydaNexClient Client in CliClients.CLIENTS)
                {
                    if (String.Compare(Client.SN, CliDevice.SN) == 0)
                    {
                        // Clean-up...
                        CliServers.Disconnect(Client.ID);
                 
                        // Remover client...
                        CliClients.Remove(Client);
                        return;
                    }
                }
            }
            return;
        }

        // Static methods to aid in UI implementation...

        public static CydaNexDevice GetDeviceByID(List<CydaNexDevice> Devices, String Id)
        {
            // Returns null for a null list or null ID; otherwise returns the first device whose ID
            // matches exactly.
            if((Devices != null) && (Id != null))
            {
                foreach(CydaNexDevice Device in Devices)
                {
                    if (String.Compare(Device.ID, Id) == 0)
                    {
                        return Device;
                    }
                }
            }
            return null;
        }

        public static CydaNexDevice GetDeviceBySN(List<CydaNexDevice> Devices, String Sn)
        {
            // Same rule as GetDeviceByID, matched on serial number instead.
            if ((Devices != null) && (Sn != null))
            {
                foreach (CydaNexDevice Device in Devices)
                {
                    if (String.Compare(Device.SN, Sn) == 0)
                    {
                        return Device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Starts Cmd and waits up to TimeOut for the first result. If that wait ends with an
        /// event, Resp is still null. The loop then keeps polling, in rounds of up to TimeOut each,
        /// until a response arrives, and the events seen along the way are discarded. It returns
        /// false if any wait sees neither an event nor a response.
        /// </summary>
        static public bool CmdRespEvent(CydaNexClient Client, CydaNexCmd Cmd, out CydaNexResp Resp, TimeSpan TimeOut)
        {
            Resp = null;

            // Encapsulate..
            CydaNexEvent Event = null;
            if (CmdRespStart(Client, Cmd, out Resp, out Event, TimeOut))
            {
                while (Resp == null)
                {
                    // Bounce out awaiting completion...
                    if (!CmdRespEvent(Client, Cmd, out Resp, out Event, TimeOut))
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Start must come before the first poll so that there is a running command to wait on.
        /// </summary>
        static private bool CmdRespStart(CydaNexClient Client, CydaNexCmd Cmd, out CydaNexResp Resp, out CydaNexEvent Event, TimeSpan TimeOut)
        {
            // Start...
            Start(Client, Cmd);
            return CmdRespEvent(Client, Cmd, out Resp, out Event, TimeOut);
        }

        /// <summary>
        /// Polls without sleeping and checks for an event before a response on every pass. An event
        /// returns true at once and leaves the command running. A response calls Stop and returns
        /// true. Otherwise the loop continues until TimeOut has elapsed since DateTime.Now at
        /// entry. Because the loop is do-while, a zero TimeOut still makes one pass. With a TimeOut
        /// of 200 ms, a command with no reply is stopped after about 200 ms and false is returned.
        /// </summary>
        static private bool CmdRespEvent(CydaNexClient Client, CydaNexCmd Cmd, out CydaNexResp Resp, out CydaNexEvent Event, TimeSpan TimeOut)
        {
            Resp = null;
            Event = null;

            // Setup a timer variables...
            DateTime StartTime = DateTime.Now;
            DateTime EndTime;
            TimeSpan ElapsedTime;
            do
            {
                // Check for event...
                if (GetEvent(Client, out Event))
                {
                    if (Event != null)
                    {
                        return true;
                    }
                }

                // Check for response?
                if (GetResp(Client, out Resp))
                {
                    if (Resp != null)
                    {
                        Stop(Client);
                        return true;
                    }
                }

                // Get new time...
                EndTime = DateTime.Now;
                ElapsedTime = EndTime.Subtract(StartTime);

                // Cycle...
            } while (ElapsedTime.TotalMilliseconds < TimeOut.TotalMilliseconds);

            // Command wasn't processed, cancel to remove from queue...
            Stop(Client);
            return false;
        }

        static private void Start(CydaNexClient Client, CydaNexCmd Cmd)
        {
            // All four wrappers act on the server bound to the client by OpenClient.
            Client.SERVER.Start(Cmd);
        }

        static private void Stop(CydaNexClient Client)
        {
            Client.SERVER.Stop();
        }

        static private bool GetResp(CydaNexClient Client, out CydaNexResp Resp)
        {
            return Client.SERVER.GetResp(out Resp);
        }

        static private bool GetEvent(CydaNexClient Client, out CydaNexEvent Event)
        {
            return Client.SERVER.GetEvent(out Event);
        }
    }
}
