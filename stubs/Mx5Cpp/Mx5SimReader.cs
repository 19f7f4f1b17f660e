// Stands in for the reader behind the native Mx5Cpp USB layer: answers the BL3 frames
// (AA BB len payload chk) sent to its posh interface from its own state. The state is kept per
// serial number for the life of the process, so it survives close/reopen and re-enumeration.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;

namespace Mx5Cpp
{
    internal class Mx5SimReader
    {
        private static Dictionary<string, Mx5SimReader> Readers = new Dictionary<string, Mx5SimReader>();

        // Flash layout reported by FMD GetInfo: 256 KiB of 1 KiB pages, the application from 0x08006000 (Mx5FmdFile.ADDRESS).
        private const uint FLASH_ADDR = 0x08000000, FLASH_SIZE = 0x40000, PAGE_SIZE = 1024;
        private const uint APP_ADDR = 0x08006000, APP_SIZE = FLASH_ADDR + FLASH_SIZE - APP_ADDR;

        public bool Bootloader;
        private byte[] HwId;
        private List<byte[]>[] Files = { new List<byte[]>(), new List<byte[]>() };   // 0 = system, 1 = application profiles
        private List<byte[]> Factory = new List<byte[]>();
        private byte[] Flash = new byte[FLASH_SIZE];
        private byte[] Page = new byte[PAGE_SIZE];

        private Mx5SimReader(XmlElement dev)
        {
            HwId = Encoding.ASCII.GetBytes(dev.GetAttribute("hwid"));
            for (int i = 0; i < Flash.Length; i++) Flash[i] = 0xFF;
            Files[0].Add(Profile(0x1001, HwId));
            Files[1].Add(Profile(0x1001, HwId));
            uint bl3id = dev.HasAttribute("bl3id") ? Convert.ToUInt32(dev.GetAttribute("bl3id"), 16) : 0x01000000;
            Files[0].Add(Profile(0x3000, BitConverter.GetBytes(bl3id)));
            // <profile id="5001" val="03" />: the application profiles the firmware sets up by default.
            foreach (XmlElement e in dev.GetElementsByTagName("profile"))
            {
                List<byte> val = new List<byte>();
                foreach (string b in e.GetAttribute("val").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) val.Add(Convert.ToByte(b, 16));
                Factory.Add(Profile(Convert.ToUInt16(e.GetAttribute("id"), 16), val.ToArray()));
            }
            Defaults();
        }

        // A starting application creates the default profiles that are missing.
        private void Defaults()
        {
            foreach (byte[] f in Factory) if (!Files[1].Exists(x => Id(x) == Id(f))) Files[1].Add(f);
        }

        public static Mx5SimReader Get(XmlElement dev)
        {
            lock (Readers)
            {
                string sn = dev.GetAttribute("sn");
                if (!Readers.ContainsKey(sn)) Readers[sn] = new Mx5SimReader(dev);
                return Readers[sn];
            }
        }

        public static Mx5SimReader Find(string sn)
        {
            lock (Readers) return Readers[sn];
        }

        private static byte[] Profile(ushort id, byte[] val)
        {
            List<byte> p = new List<byte> { 0x1E, (byte)(6 + val.Length), 0x06, 0x02, (byte)id, (byte)(id >> 8), 0x24, (byte)val.Length };
            p.AddRange(val);
            return p.ToArray();
        }

        private static ushort Id(byte[] profile)
        {
            return (ushort)(profile[4] | profile[5] << 8);
        }

        private static byte[] Cat(params object[] parts)
        {
            List<byte> b = new List<byte>();
            foreach (object o in parts)
            {
                if (o is byte[]) b.AddRange((byte[])o);
                else if (o is uint) b.AddRange(BitConverter.GetBytes((uint)o));
                else b.Add(Convert.ToByte(o));
            }
            return b.ToArray();
        }

        private static byte[] Sub(byte[] a, int from, int len)
        {
            byte[] r = new byte[len];
            Array.Copy(a, from, r, 0, len);
            return r;
        }

        // Every valid frame in the data is answered; frames with a wrong checksum are ignored.
        public List<byte[]> Process(byte[] data)
        {
            List<byte[]> replies = new List<byte[]>();
            for (int i = 0; i + 3 < data.Length; i++)
            {
                int len = data[i + 2];
                if (data[i] != 0xAA || data[i + 1] != 0xBB || len > 60 || i + 4 + len > data.Length) continue;
                byte sum = 0;
                for (int j = i + 2; j < i + 4 + len; j++) sum += data[j];
                if (sum != 0) continue;
                lock (this) replies.AddRange(Answer(Sub(data, i + 3, len)));
                i += 3 + len;
            }
            return replies;
        }

        private byte[][] Answer(byte[] p)
        {
            byte op = p.Length > 0 ? p[0] : (byte)0;
            try
            {
                switch (op)
                {
                    case 0x00: // Echo
                        return new[] { Cat(0x80, Sub(p, 1, p.Length - 1)) };
                    case 0x03: // ReadProfile file mode [n]
                        {
                            List<byte[]> file = Files[p[1]];
                            if (p[2] == 0) return new[] { Cat(0x83, p[1], 0, (byte)file.Count, (byte)(file.Count >> 8)) };
                            int n = p[3] | p[4] << 8;
                            byte[] profile = p[2] == 1 ? (n < file.Count ? file[n] : null) : file.Find(x => Id(x) == n);
                            if (profile == null) break;
                            return new[] { Cat(0x83, p[1], p[2], p[3], p[4], profile) };
                        }
                    case 0x04: // WriteProfile file profile
                        {
                            byte[] profile = Sub(p, 2, p.Length - 2);
                            if (profile.Length < 6 || profile[1] + 2 != profile.Length) break;
                            List<byte[]> file = Files[p[1]];
                            int at = file.FindIndex(x => Id(x) == Id(profile));
                            if (at < 0) file.Add(profile); else file[at] = profile;
                            return new[] { Cat(0x84, p[1]) };
                        }
                    case 0x05: // RemoveProfile file mode [n]: 0 = all, 1 = by index, 2 = by id
                        {
                            List<byte[]> file = Files[p[1]];
                            if (p[2] == 0) file.Clear();
                            else if (p[2] == 1 && (p[3] | p[4] << 8) < file.Count) file.RemoveAt(p[3] | p[4] << 8);
                            else if (p[2] == 2) file.RemoveAll(x => Id(x) == (p[3] | p[4] << 8));
                            return new[] { Cat(0x85, p[1], p[2]) };
                        }
                    case 0x07: // User: 0 = reset (to the application), 1 = LED (param 1) / beeper (param 0) pattern of 16 bytes
                        if (p[1] == 0)
                        {
                            Jump(false);
                            Defaults();
                        }
                        else if (p[1] != 1 || p[2] > 1 || p.Length != 19) break;
                        return new[] { Cat(0x87, p[1]) };
                    case 0x08: // Admin: 08 00 = erase all profiles, 08 00 00 = info (hardware ID)
                        if (p.Length == 2) { Files[0].Clear(); Files[1].Clear(); return new[] { Cat(0x88, p[1]) }; }
                        if (p[1] == 0 && p[2] == 0) return new[] { Cat(0x88, 0, 0, HwId) };
                        break;
                    case 0x0B:
                        return Fmd(p);
                }
            }
            catch (ArgumentException) { }       // short or malformed request
            catch (IndexOutOfRangeException) { }
            return new[] { new byte[] { (byte)(0xC0 | op) } };
        }

        private byte[][] Fmd(byte[] p)
        {
            // The application jumps to the bootloader on any FMD request (the reader re-enumerates
            // with its bootloader PID) and answers it with an FMD error.
            if (!Bootloader) { Jump(true); return new[] { new byte[] { 0xCA } }; }
            uint a = p.Length >= 6 ? BitConverter.ToUInt32(p, 2) : 0;
            switch (p[1])
            {
                case 0x00:
                    if (p[2] == 0x00)   // GetInfo
                        return new[] { Cat(0x8B, 0, 0, FLASH_SIZE / 1024, FLASH_SIZE / PAGE_SIZE, APP_ADDR / PAGE_SIZE, FLASH_SIZE / PAGE_SIZE - 1,
                            PAGE_SIZE, PAGE_SIZE, FLASH_ADDR, APP_SIZE, APP_ADDR) };
                    if (p[2] == 0x02)   // CRC32 of addr32 size32
                    {
                        uint addr = BitConverter.ToUInt32(p, 3), size = BitConverter.ToUInt32(p, 7);
                        if (addr < FLASH_ADDR || addr - FLASH_ADDR + size > FLASH_SIZE) break;
                        return new[] { Cat(0x8B, 0, 2, Crc32(Flash, (int)(addr - FLASH_ADDR), (int)size)) };
                    }
                    break;
                case 0x01:              // WritePage off32 data into the page buffer
                    if (a + p.Length - 6 > PAGE_SIZE) break;
                    Array.Copy(p, 6, Page, a, p.Length - 6);
                    return new[] { Cat(0x8B, 1, a) };
                case 0x02:              // BurnPage addr32 off32 size32
                    {
                        uint off = BitConverter.ToUInt32(p, 6), size = BitConverter.ToUInt32(p, 10);
                        if (a < APP_ADDR || a + size > APP_ADDR + APP_SIZE || off + size > PAGE_SIZE) break;
                        Array.Copy(Page, off, Flash, a - FLASH_ADDR, size);
                        return new[] { Cat(0x8B, 2, a) };
                    }
                case 0x03:              // DecryptFlash addr32 off32 size32 cert41
                    {
                        // A reader that decrypts the image on-chip is out of reach: the certificate is
                        // accepted and the bytes are left as burnt. The reader acknowledges the request
                        // and reports again when it is done.
                        uint size = BitConverter.ToUInt32(p, 10);
                        if (p.Length != 14 + 41 || a < APP_ADDR || a + size > APP_ADDR + APP_SIZE) break;
                        return new[] { Cat(0x8B, 3, a), Cat(0x8B, 3, a) };
                    }
            }
            return new[] { new byte[] { 0xCA } };
        }

        private void Jump(bool bootloader)
        {
            if (Bootloader == bootloader) return;
            Bootloader = bootloader;
            ThreadPool.QueueUserWorkItem(s => Mx5UsbHid.Changed());
        }

        // IEEE CRC-32 (reflected 0xEDB88320), as the host's Mx5CRC32.
        private static uint Crc32(byte[] data, int from, int size)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = from; i < from + size; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
