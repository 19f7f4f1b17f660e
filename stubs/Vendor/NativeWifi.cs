// Stand-in for ManagedWifi's NativeWifi.WlanClient (the Windows WLAN API, wlanapi.dll).
// This PC has no wireless interfaces here, so the interface list is empty.
using System.Collections.Generic;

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
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags) { return new Wlan.WlanAvailableNetwork[0]; }
        }

        public WlanInterface[] Interfaces { get { return new WlanInterface[0]; } }
    }
}
