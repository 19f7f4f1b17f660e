// Stands in for the native Mx5Cpp USB layer (C++/CLI): one physical reader and its interfaces.
using System;
using System.Collections.Generic;

namespace Mx5Cpp
{
    public class Mx5UsbDevice
    {
        private List<Mx5UsbIf> Ifs = new List<Mx5UsbIf>();

        public string RegId { get; set; }
        public int Vid { get; set; }
        public int Pid { get; set; }
        public string SN { get; set; }
        public byte[] HwId { get; set; }

        public void Add(Mx5UsbHidIf If)
        {
            Ifs.Add(If);
        }

        public void Add(Mx5UsbVrsIf If)
        {
            Ifs.Add(If);
        }

        // The posh is the reader's first HID interface, else its first virtual COM port.
        public Mx5UsbIf GetPosh()
        {
            return Ifs.Find(If => If.Posh) ?? Ifs.Find(If => If.Type == 1);
        }

        public List<Mx5UsbIf> GetChannel(int port)
        {
            List<Mx5UsbIf> list = Ifs.FindAll(If => If.Channel == port);
            return list.Count > 0 ? list : null;
        }

        // i-th virtual COM port of the device ("Name (COMn)"), empty when there is none.
        public string GetComPortName(int i)
        {
            List<Mx5UsbIf> vrs = Ifs.FindAll(If => If.Type == 1);
            vrs.Sort((a, b) => a.IfNo.CompareTo(b.IfNo));
            return i >= 0 && i < vrs.Count ? ((Mx5UsbVrsIf)vrs[i]).PortStr : string.Empty;
        }
    }

    public class Mx5Hub
    {
        public List<string> RegIds { get; private set; }
        public List<string> HubDevices { get; private set; }

        public Mx5Hub()
        {
            RegIds = new List<string>();
            HubDevices = new List<string>();
        }

        public static List<Mx5Hub> EnumerateHubs()
        {
            return Mx5UsbHid.Hubs();
        }
    }
}
