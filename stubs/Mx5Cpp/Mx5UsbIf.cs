// Stands in for the native Mx5Cpp USB layer (C++/CLI): the USB interfaces of the attached readers,
// read from Mx5CppDevices.xml in the current folder (see Mx5UsbHid).
using System;

namespace Mx5Cpp
{
    public class Mx5UsbIf
    {
        public int Type { get; protected set; }   // 1 = virtual COM (VRS), 0 = HID
        public int IfNo { get; set; }
        public string IfIdStr { get; set; }
        public string RegId { get; set; }
        public bool IsOpen { get; internal set; }
        internal string SN;
        internal bool Posh;
        internal int Channel = -1;

        // The native GetPosh() result is used both as an interface and as a posh.
        public static implicit operator Mx5UsbPosh(Mx5UsbIf If)
        {
            if (If == null) return null;
            return If is Mx5UsbVrsIf ? new Mx5UsbPosh((Mx5UsbVrsIf)If) : new Mx5UsbPosh((Mx5UsbHidIf)If);
        }
    }

    public class Mx5UsbHidIf : Mx5UsbIf
    {
        public Mx5UsbHidIf()
        {
            Type = 0;
        }
    }

    public class Mx5UsbVrsIf : Mx5UsbIf
    {
        public Mx5UsbVrsIf()
        {
            Type = 1;
        }

        public string PortStr { get; set; }
    }
}
