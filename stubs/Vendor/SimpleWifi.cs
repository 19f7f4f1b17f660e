// Stand-in for the SimpleWifi library (the PC's Wi-Fi adapter through the Windows WLAN API).
// The access points in range are the lines of AccessPoints.txt in the working folder (the stand-in
// K9J unit, stubs/SerialUnit, lists its bootloader's "Mx5-AP" there); joining one always succeeds.
using System.Collections.Generic;
using System.IO;

namespace SimpleWifi
{
    public class Wifi
    {
        public bool NoWifiAvailable { get { return false; } }

        public List<AccessPoint> GetAccessPoints()
        {
            List<AccessPoint> aps = new List<AccessPoint>();
            foreach (string name in File.Exists("AccessPoints.txt") ? File.ReadAllLines("AccessPoints.txt") : new string[0])
                if (name != "") aps.Add(new AccessPoint { Name = name });
            return aps;
        }

        public void Disconnect() { }
    }

    public class AccessPoint
    {
        public string Name { get; set; }
        public bool IsConnected { get; set; }
        public bool Connect(AuthRequest request, bool overwriteProfile) { IsConnected = true; return true; }
        public void DeleteProfile() { }
    }

    public class AuthRequest
    {
        public AuthRequest(AccessPoint ap) { }
        public string Password { get; set; }
    }
}
