// Stand-in for the SimpleWifi library (the PC's Wi-Fi adapter through the Windows WLAN API).
// The access points in range are the lines of AccessPoints.txt in the working folder, one
// "name;password" a line (the stand-in K9J unit, stubs/SerialUnit, lists its bootloader's "Mx5-AP"
// there); joining one takes its password. No file or no line: the PC has no Wi-Fi.
using System.Collections.Generic;
using System.IO;

namespace SimpleWifi
{
    public class Wifi
    {
        public bool NoWifiAvailable { get { return GetAccessPoints().Count == 0; } }

        public List<AccessPoint> GetAccessPoints()
        {
            List<AccessPoint> aps = new List<AccessPoint>();
            foreach (string line in File.Exists("AccessPoints.txt") ? File.ReadAllLines("AccessPoints.txt") : new string[0])
            {
                int at = line.IndexOf(';');
                if (line != "")
                {
                    aps.Add(new AccessPoint { Name = line.Substring(0, at), password = line.Substring(at + 1) });
                }
            }
            return aps;
        }

        public void Disconnect() { }
    }

    public class AccessPoint
    {
        internal string password;
        public string Name { get; set; }
        public bool IsConnected { get; private set; }
        public bool Connect(AuthRequest request, bool overwriteProfile)
        {
            IsConnected = request.Password == password;
            return IsConnected;
        }
        public void DeleteProfile() { }
    }

    public class AuthRequest
    {
        public AuthRequest(AccessPoint ap) { }
        public string Password { get; set; }
    }
}
