// Stands in for the native Mx5Cpp USB layer (C++/CLI): enumeration of the attached readers; and for
// Windows, which tells the program's windows of arrival and removal with WM_DEVICECHANGE. The attached
// readers are listed in Mx5CppDevices.xml in the current folder, re-read at each enumeration, so
// editing the file attaches/detaches readers:
// <mx5cppdevices>
//   <device vid="0980" pid="9201" blpid="9200" sn="SIM0001" hwid="MX1800GGGGXXXX" hub="HUB1" [bl3id="01000000"]>
//     <hid ifno="0" />                                   first hid = the BL3 'posh' interface
//     <hid ifno="1" channel="12" data="02 41 42 03" />   channel: port number for GetChannel; data: a report the reader sends
//     <vrs ifno="2" port="COM5" name="Virtual COM Port" [channel="1"] />
//     <profile id="5001" val="03" />                      a factory-default application profile of the reader
//   </device>
// </mx5cppdevices>
// A reader in its bootloader enumerates with blpid and its posh interface only.
// From the first enumeration on, each change of the file is sent to the program's open forms, on
// their UI thread, as WM_DEVICECHANGE with DBT_DEVICEARRIVAL / DBT_DEVICEREMOVECOMPLETE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Mx5Cpp
{
    public class Mx5UsbHid
    {
        public const string FILE = "Mx5CppDevices.xml";

        private const int WM_DEVICECHANGE = 0x0219, DBT_DEVICEARRIVAL = 0x8000, DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
        private static FileSystemWatcher watcher;
        private static List<string> known;

        public static List<Mx5UsbHidIf> EnumerateHidIfs()
        {
            List<Mx5UsbHidIf> list = new List<Mx5UsbHidIf>();
            foreach (Mx5UsbIf If in Enumerate()) if (If is Mx5UsbHidIf) list.Add((Mx5UsbHidIf)If);
            return list;
        }

        public static List<Mx5UsbVrsIf> EnumerateVrsIfs()
        {
            List<Mx5UsbVrsIf> list = new List<Mx5UsbVrsIf>();
            foreach (Mx5UsbIf If in Enumerate()) if (If is Mx5UsbVrsIf) list.Add((Mx5UsbVrsIf)If);
            return list;
        }

        internal static List<Mx5Hub> Hubs()
        {
            Dictionary<string, Mx5Hub> hubs = new Dictionary<string, Mx5Hub>();
            List<Mx5Hub> list = new List<Mx5Hub>();
            foreach (XmlElement dev in Devices())
            {
                string name = dev.GetAttribute("hub");
                if (name == "") continue;
                if (!hubs.ContainsKey(name))
                {
                    hubs[name] = new Mx5Hub();
                    list.Add(hubs[name]);
                }
                string regId = RegId(dev);
                hubs[name].RegIds.Add(regId);
                hubs[name].HubDevices.Add(regId);
            }
            return list;
        }

        internal static bool IsAttached(string sn)
        {
            foreach (XmlElement dev in Devices())
                if (dev.GetAttribute("sn") == sn) return true;
            return false;
        }

        private static string RegId(XmlElement dev)
        {
            string sn = dev.GetAttribute("sn");
            string pid = Mx5SimReader.Get(dev).Bootloader ? dev.GetAttribute("blpid") : dev.GetAttribute("pid");
            return "USB\\VID_" + dev.GetAttribute("vid").ToUpper() + "&PID_" + pid.ToUpper() + "\\" + sn;
        }

        private static List<XmlElement> Devices()
        {
            List<XmlElement> list = new List<XmlElement>();
            for (int retry = 0; retry < 5 && File.Exists(FILE); retry++)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(FILE);
                    foreach (XmlElement dev in doc.DocumentElement.GetElementsByTagName("device")) list.Add(dev);
                    return list;
                }
                catch (Exception) { Thread.Sleep(50); }  // file being written
            }
            return list;
        }

        private static List<Mx5UsbIf> Enumerate()
        {
            Watch();
            List<Mx5UsbIf> list = new List<Mx5UsbIf>();
            foreach (XmlElement dev in Devices())
            {
                Mx5SimReader reader = Mx5SimReader.Get(dev);
                string sn = dev.GetAttribute("sn");
                string pid = reader.Bootloader ? dev.GetAttribute("blpid") : dev.GetAttribute("pid");
                bool posh = true;
                int vrs = 0;
                foreach (XmlNode node in dev.ChildNodes)
                {
                    XmlElement e = node as XmlElement;
                    if (e == null || (e.Name != "hid" && e.Name != "vrs") || (reader.Bootloader && !(posh && e.Name == "hid"))) continue;
                    int ifNo = int.Parse(e.GetAttribute("ifno"));
                    string path = "\\\\?\\" + (e.Name == "hid" ? "hid" : "usb") + "#vid_" + dev.GetAttribute("vid").ToLower() + "&pid_" + pid.ToLower()
                        + "&mi_" + ifNo.ToString("x2") + "#" + sn.ToLower() + "&0&000" + ifNo + "#"
                        + (e.Name == "hid" ? "{4d1e55b2-f16f-11cf-88cb-001111000030}" : "{86e0d1e0-8089-11d0-9ce4-08003e301f73}");
                    Mx5UsbIf If;
                    if (e.Name == "hid")
                    {
                        If = new Mx5UsbHidIf();
                        If.Posh = posh;
                        If.Channel = posh ? 0 : -1;
                        posh = false;
                    }
                    else
                    {
                        If = new Mx5UsbVrsIf();
                        ((Mx5UsbVrsIf)If).PortStr = e.GetAttribute("name") + " (" + e.GetAttribute("port") + ")";
                        If.Channel = vrs++ == 0 ? 1 : 3;
                    }
                    if (e.HasAttribute("channel")) If.Channel = int.Parse(e.GetAttribute("channel"));
                    If.IfIdStr = path;
                    If.RegId = RegId(dev);
                    If.SN = sn;
                    Mx5UsbChannel.Arrive(path, e.GetAttribute("data"));
                    list.Add(If);
                }
            }
            return list;
        }

        private static List<string> RegIds()
        {
            List<string> ids = new List<string>();
            foreach (XmlElement dev in Devices()) ids.Add(RegId(dev));
            return ids;
        }

        private static void Watch()
        {
            lock (typeof(Mx5UsbHid))
            {
                if (watcher != null) return;
                known = RegIds();
                watcher = new FileSystemWatcher(Directory.GetCurrentDirectory(), FILE);
                FileSystemEventHandler changed = (s, e) => Changed();
                watcher.Changed += changed;
                watcher.Created += changed;
                watcher.Deleted += changed;
                watcher.Renamed += (s, e) => Changed();
                watcher.EnableRaisingEvents = true;
            }
        }

        // Also called when a reader jumps between application and bootloader (it re-enumerates).
        internal static void Changed()
        {
            if (watcher == null) return;
            List<string> now, before;
            lock (typeof(Mx5UsbHid))
            {
                Thread.Sleep(100);
                now = RegIds();
                before = known;
                known = now;
            }
            Enumerate();    // queues the reports of interfaces whose data= changed
            if (before.Exists(id => !now.Contains(id))) Post(DBT_DEVICEREMOVECOMPLETE);
            if (now.Exists(id => !before.Contains(id))) Post(DBT_DEVICEARRIVAL);
        }

        private static void Post(int change)
        {
            foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
            {
                if (!form.IsHandleCreated) continue;
                form.BeginInvoke(new Action(() => WndProc.Invoke(form, new object[] { Message.Create(form.Handle, WM_DEVICECHANGE, (IntPtr)change, IntPtr.Zero) })));
            }
        }
    }
}
