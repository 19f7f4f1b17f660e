// Stand-in for ManagedWifi's NativeWifi.WlanClient (the Windows WLAN API, wlanapi.dll).
// One wireless interface, which sees the networks listed in AccessPoints.txt in the working folder
// (one "name;password" a line, see SimpleWifi.cs).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NativeWifi
{
    public class Wlan
    {
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
        }
    }

    public class WlanClient
    {
        public class WlanInterface
        {
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
            {
                List<Wlan.WlanAvailableNetwork> list = new List<Wlan.WlanAvailableNetwork>();
                foreach (string name in File.Exists("AccessPoints.txt") ? File.ReadAllLines("AccessPoints.txt") : new string[0])
                {
                    Wlan.WlanAvailableNetwork n = new Wlan.WlanAvailableNetwork();
                    n.dot11Ssid.SSID = Encoding.ASCII.GetBytes(name.Split(';')[0]);
                    n.dot11Ssid.SSIDLength = (uint)n.dot11Ssid.SSID.Length;
                    list.Add(n);
                }
                return list.ToArray();
            }
        }

        public WlanInterface[] Interfaces { get { return new WlanInterface[] { new WlanInterface() }; } }
    }
}
