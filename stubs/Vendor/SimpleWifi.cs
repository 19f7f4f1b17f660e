// Stand-in for the SimpleWifi library (the PC's Wi-Fi adapter through the Windows WLAN API).
// This PC has no Wi-Fi adapter here: NoWifiAvailable is true and no access points are seen.
using System.Collections.Generic;

namespace SimpleWifi
{
    public class Wifi
    {
        public bool NoWifiAvailable { get { return true; } }
        public List<AccessPoint> GetAccessPoints() { return new List<AccessPoint>(); }
        public void Disconnect() { }
    }

    public class AccessPoint
    {
        public string Name { get; set; }
        public bool IsConnected { get; set; }
        public bool Connect(AuthRequest request, bool overwriteProfile) { return false; }
        public void DeleteProfile() { }
    }

    public class AuthRequest
    {
        public AuthRequest(AccessPoint ap) { }
        public string Password { get; set; }
    }
}
