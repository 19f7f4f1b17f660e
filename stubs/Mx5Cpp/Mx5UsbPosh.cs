// Stands in for the native Mx5Cpp USB layer (C++/CLI): the HID link to the reader's own ("posh")
// interface and its other channel interfaces. Send hands each BL3 frame to the simulated reader
// (Mx5SimReader); Recv returns its answers, one 64-byte input report each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Mx5Cpp
{
    public class Mx5UsbPosh
    {
        private Mx5UsbIf If;
        private Queue<byte[]> Reports = new Queue<byte[]>();

        public Mx5UsbPosh(Mx5UsbHidIf If)
        {
            this.If = If;
        }

        public Mx5UsbPosh(Mx5UsbVrsIf If)
        {
            this.If = If;
        }

        public int InputReportLength { get { return 65; } }     // incl. report id
        public int FeatureReportLength { get { return 65; } }
        public string SerialNumber { get { return If.SN; } }
        public bool IsOpen { get { return If.IsOpen; } }
        public Mx5UsbIf getIf()
        {
            return If;
        }

        public bool Open()
        {
            if (!Mx5UsbHid.IsAttached(If.SN)) return false;
            If.IsOpen = If.Type != 1;   // a virtual COM port is opened by the serial master
            return true;
        }

        public void Close()
        {
            If.IsOpen = false;
        }

        public int Send(byte[] data)
        {
            if (!If.IsOpen || If.Type == 1) return 0;
            foreach (byte[] payload in Mx5SimReader.Find(If.SN).Process(data))
            {
                byte[] report = new byte[64];
                report[0] = 0xAA;
                report[1] = 0xBB;
                report[2] = (byte)payload.Length;
                Array.Copy(payload, 0, report, 3, payload.Length);
                byte chk = (byte)payload.Length;
                foreach (byte b in payload) chk += b;
                report[3 + payload.Length] = (byte)-chk;
                lock (Reports)
                {
                    Reports.Enqueue(report);
                    Monitor.PulseAll(Reports);
                }
            }
            return data.Length;
        }

        public byte[] Recv(uint ms)
        {
            return Wait(Reports, ms);
        }

        internal static byte[] Wait(Queue<byte[]> queue, uint ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            lock (queue)
            {
                while (queue.Count == 0)
                {
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(queue, left)) return null;
                }
                return queue.Dequeue();
            }
        }
    }

    // A channel interface (HID or virtual COM) of a reader; Recv returns the reports the reader
    // sends, here the data="hex bytes" of the interface in Mx5CppDevices.xml, queued once each time
    // the attribute gets a new value.
    public class Mx5UsbChannel
    {
        private static Dictionary<string, string> Seen = new Dictionary<string, string>();
        private static Dictionary<string, Queue<byte[]>> Queues = new Dictionary<string, Queue<byte[]>>();
        private Mx5UsbIf If;

        public Mx5UsbChannel(Mx5UsbHidIf If)
        {
            this.If = If;
        }

        public Mx5UsbChannel(Mx5UsbVrsIf If)
        {
            this.If = If;
        }

        public string SerialNumber { get { return If.SN; } }
        public bool Open()
        {
            return Mx5UsbHid.IsAttached(If.SN);
        }

        public void Close() { }
        public int Send(byte[] data)
        {
            return data.Length;
        }

        public int SendOut(byte[] data)
        {
            return data.Length;
        }

        public byte[] Recv(uint ms)
        {
            return Mx5UsbPosh.Wait(Queue(If.IfIdStr), ms);
        }

        internal static void Arrive(string path, string data)
        {
            lock (Seen)
            {
                string seen;
                if (data == "" || (Seen.TryGetValue(path, out seen) && seen == data)) return;
                Seen[path] = data;
            }
            List<byte> report = new List<byte>();
            foreach (string b in data.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                report.Add(byte.Parse(b, NumberStyles.HexNumber));
            Queue<byte[]> queue = Queue(path);
            lock (queue)
            {
                queue.Enqueue(report.ToArray());
                Monitor.PulseAll(queue);
            }
        }

        private static Queue<byte[]> Queue(string path)
        {
            lock (Queues)
            {
                if (!Queues.ContainsKey(path)) Queues[path] = new Queue<byte[]>();
                return Queues[path];
            }
        }
    }
}
