/*
 * Holds what the tool knows about one attached device: its registration ID, serial number,
 * VID/PID, name, hardware ID and a link back to its client. Apart from ISBOOTLOAD, every property
 * is a plain stored value. SN and VIDPID start out null and are filled when a client binds a
 * server.
 */
using System;


using CydaNex.CydaNexService;
using DraveDor.Mx5Profile;

using DraveDor;

using DraveDor.Mx5Transport;

namespace CydaNex
{
    public class CydaNexDevice
    {
        private String RegId;
        private String SerialNumber;
        private String VidPid;
        private String Name;
        private Byte[] HwId;
        private CydaNexClient CliClient;

        /// <summary>
        /// Only the registration ID is known at creation; the hardware ID and the client link start
        /// out null.
        /// </summary>
        public CydaNexDevice(String RegId)
        {
            this.RegId = RegId;
            HwId = null;
            CliClient = null;
        }

        public string ID
        {
            get { return RegId; }
            set { RegId = value; }
        }

        public string SN
        {
            get { return SerialNumber; }
            set { SerialNumber = value; }
        }

        public string VIDPID
        {
            get { return VidPid; }
            set { VidPid = value; }
        }

        public string NAME
        {
            get { return Name; }
            set { Name = value; }
        }

        public Byte[] HWID
        {
            get { return HwId; }
            set { HwId = value; }
        }

        /// <summary>
        /// Worked out on each read from the stored VID/PID, so it reflects that string, not a fresh
        /// query to the device.
        /// </summary>
        public Boolean ISBOOTLOAD
        {
            get { return DraveDor.DraveDorApi.IsBootload(VidPid); }
        }

        public CydaNexClient CLIENT
        {
            get { return CliClient; }
            set { CliClient = value; }
        }
    }
}
