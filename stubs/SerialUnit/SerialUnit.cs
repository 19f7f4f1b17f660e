// Stand-in for a K9J serial unit (the Bluetooth/Wi-Fi reader behind the USB virtual COM port,
// VID/PID 0980:904F..9053). It serves the device end of a socat pty pair and answers the K9J
// utility frames (40 40 40 cmd len payload crc16) from the state it keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mx5Manager.Mx5FMD;

namespace SerialUnit
{
    public class Unit
    {
        readonly byte[][] blocks = new byte[4][]; // GEN, MSR, CAM, RFID: 48 bytes each; GEN holds the hwid
        readonly List<string> networks = new List<string>();
        readonly string uploadFile, cardFile, apFile;
        string btName = "K9J-Unit", paired = "001A7DDA7113", mainVersion = "2.10", bootVersion = "1.05", login = "k9j;k9j", apPassword = "<ap-password>";
        bool wifi, bootload, upgrading, testMode;
        byte[] iv;
        int rawMv = 3900;
        int[] calLow, calHigh; // { raw mV, reference mV }

        /// <summary>Upgrades are expected as mainApp.fmd in uploadDir; in test mode the unit sends
        /// the bytes of card.txt there (a card it reads) and removes the file. AccessPoints.txt there
        /// lists the access points in range (the PC's Wi-Fi stand-in reads it); while its bootloader
        /// runs, the unit's own "Mx5-AP" line with its password heads the file.</summary>
        public Unit(byte[] hwid, string uploadDir)
        {
            blocks[0] = new byte[48];
            Buffer.BlockCopy(hwid, 0, blocks[0], 0, 4);
            uploadFile = Path.Combine(uploadDir, "mainApp.fmd");
            cardFile = Path.Combine(uploadDir, "card.txt");
            apFile = Path.Combine(uploadDir, "AccessPoints.txt");
            Defaults();
        }

        void Defaults()
        {
            byte[] gen = new byte[48];
            Buffer.BlockCopy(blocks[0], 0, gen, 0, 4);
            ushort crc = Crc(Sub(gen, 0, 4));
            gen[4] = (byte)(crc >> 8);
            gen[5] = (byte)crc;
            new byte[] { 1, 1, 1, 0, 1, 0, 0, 0, 1, 0 }.CopyTo(gen, 6);
            blocks[0] = gen;
            blocks[1] = new byte[48];
            new byte[] { 0, 1, 0, 1, 0x25, 1, 0x3F, 1, 1, 0, 1, 0x3B, 1, 0x3F, 1, 1, 0, 1, 0x3B, 1, 0x3F, 1 }.CopyTo(blocks[1], 0);
            blocks[2] = new byte[48];
            for (int i = 0; i < 15; i++)
                blocks[2][i] = 1;
            new byte[] { 0, 0, 0, 0, 1, 5, 5, 1, 0 }.CopyTo(blocks[2], 30);
            blocks[3] = new byte[48];
            new byte[] { 1, 1, 1, 0, 3, 1, 0, 0 }.CopyTo(blocks[3], 0);
        }

        int Millivolts()
        {
            int[] a = calLow ?? calHigh, b = calHigh ?? calLow;
            if (a == null)
                return rawMv;
            if (a[0] == b[0])
                return rawMv + b[1] - b[0];
            return a[1] + (rawMv - a[0]) * (b[1] - a[1]) / (b[0] - a[0]);
        }

        /// <summary>Reply payload for one request, or null for no reply.</summary>
        public byte[] Handle(byte cmd, byte[] d)
        {
            byte[] ok = new byte[0];
            switch (cmd)
            {
                case 0x3F: // PING: 1 main application, 0 bootloader; an upgrade installs an uploaded
                    // firmware file that fits the unit, with the IV handed over, and runs its version
                    if (upgrading && File.Exists(uploadFile))
                    {
                        Mx5FmdFile fmd = new Mx5FmdFile(File.ReadAllBytes(uploadFile));
                        File.Delete(uploadFile);
                        upgrading = false;
                        if (fmd.IsDeviceSupported(Encoding.ASCII.GetBytes(BitConverter.ToString(blocks[0], 0, 4).Replace("-", ""))) && fmd.IV.SequenceEqual(iv))
                        {
                            mainVersion = fmd.GetFileInfo2().Split(' ')[2];     // "Firmware Ver: M.N.R ..."
                            Bootload(false);
                        }
                    }
                    return new byte[] { (byte)(bootload ? 0 : 1) };
                case 0x03: Bootload(true); return ok;
                case 0x07: case 0x08: testMode = cmd == 0x07; return ok;
                case 0x11: // SET_HWID: four hex digits, the first two bytes of the ID; anything else is refused (no reply)
                    if (d.Length != 4 || !ushort.TryParse(Encoding.ASCII.GetString(d), NumberStyles.AllowHexSpecifier, null, out ushort id))
                        return null;
                    blocks[0][0] = (byte)(id >> 8);
                    blocks[0][1] = (byte)id;
                    ushort crc = Crc(Sub(blocks[0], 0, 4));
                    blocks[0][4] = (byte)(crc >> 8);
                    blocks[0][5] = (byte)crc;
                    return ok;
                case 0x12: case 0x13: case 0x14: case 0x15: // SET_*_BLOCK: 48 data bytes and their CRC
                    if (d.Length != 50 || Crc(Sub(d, 0, 48)) != ((d[48] << 8) | d[49]))
                        return null;
                    blocks[cmd - 0x12] = Sub(d, 0, 48);
                    return ok;
                case 0x16: Defaults(); return ok;
                case 0x18: case 0x19: return ok;
                case 0x22: upgrading = Bootload(false); return ok;
                case 0x23: case 0x24: wifi = cmd == 0x23; return ok;
                case 0x25: return Encoding.UTF8.GetBytes(login);
                case 0x26: iv = d; upgrading = true; return ok;
                case 0x28: // ADD_NETWORK: wpa_supplicant text with ssid="name" and psk="password", kept as "name;password"
                    string conf = Encoding.UTF8.GetString(d);
                    int s = conf.IndexOf("ssid=\""), p = conf.IndexOf("psk=\"");
                    if (s < 0 || p < 0)
                        return null;
                    s += 6;
                    p += 5;
                    networks.Add(conf.Substring(s, conf.IndexOf('"', s) - s) + ";" + conf.Substring(p, conf.IndexOf('"', p) - p));
                    return ok;
                case 0x29: networks.Clear(); return ok;
                case 0x2A: paired = "Not Paired"; return ok;
                case 0x2B: btName = Encoding.UTF8.GetString(d); paired = "Not Paired"; return ok;
                case 0x2C: case 0x2D: // calibration high/low: reference mV for the present reading
                    int[] point = { rawMv, (d[0] << 8) | d[1] };
                    if (cmd == 0x2C) calHigh = point; else calLow = point;
                    return ok;
                case 0x31: case 0x32: case 0x33: case 0x34: // GET_*_BLOCK
                    byte[] block = new byte[50];
                    blocks[cmd - 0x31].CopyTo(block, 0);
                    ushort bcrc = Crc(blocks[cmd - 0x31]);
                    block[48] = (byte)(bcrc >> 8);
                    block[49] = (byte)bcrc;
                    return block;
                case 0x36: return Encoding.UTF8.GetBytes("myBTName=" + btName + "*pairedDevice=" + paired);
                case 0x3A:
                    int mv = Millivolts();
                    int pct = Math.Max(0, Math.Min(100, (mv - 3300) * 100 / 900));
                    return new byte[] { (byte)pct, (byte)(mv >> 8), (byte)mv };
                case 0x3B: // the bootloader is an access point; in the main application an IP needs Wi-Fi and
                    // a network whose name and password match an access point in range (a line of AccessPoints.txt)
                    string net = networks.Count > 0 ? networks[networks.Count - 1] : "";
                    string ip = bootload || (wifi && net != "" && File.Exists(apFile) && File.ReadAllLines(apFile).Contains(net)) ? "127.0.0.1" : "";
                    return Encoding.UTF8.GetBytes("WIFI=" + (wifi ? "ON" : "OFF") + "*IP=" + ip + "*ssid=" + net.Split(';')[0]);
                case 0x3C: return Encoding.UTF8.GetBytes(bootVersion);
                case 0x3D: return Sub(blocks[0], 0, 4);
                case 0x3E: return Encoding.UTF8.GetBytes(mainVersion);   // the installed main application, asked in the bootloader too
            }
            return null;
        }

        bool Bootload(bool on)
        {
            bootload = on;
            string line = "Mx5-AP;" + apPassword + "\n", text = File.Exists(apFile) ? File.ReadAllText(apFile) : "";
            if (on && !text.StartsWith(line))
                File.WriteAllText(apFile, line + text);
            else if (!on && text.StartsWith(line))
                File.WriteAllText(apFile, text.Substring(line.Length));
            return on;
        }

        /// <summary>Answers the frames read from s until it ends.</summary>
        public void Serve(Stream s)
        {
            List<byte> rx = new List<byte>();
            byte[] buf = new byte[512];
            int n;
            new System.Threading.Thread(() =>
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(200);
                    if (testMode && File.Exists(cardFile))
                    {
                        byte[] card = File.ReadAllBytes(cardFile);
                        File.Delete(cardFile);
                        try
                        {
                            lock (s)
                            {
                                s.Write(card, 0, card.Length);
                                s.Flush();
                            }
                        }
                        catch (Exception)
                        {
                            return;     // the port has closed
                        }
                    }
                }
            }) { IsBackground = true }.Start();
            while ((n = s.Read(buf, 0, buf.Length)) > 0)
            {
                rx.AddRange(Sub(buf, 0, n));
                while (true)
                {
                    int at = 0;
                    while (at + 3 <= rx.Count && !(rx[at] == 0x40 && rx[at + 1] == 0x40 && rx[at + 2] == 0x40))
                        at++;
                    rx.RemoveRange(0, at);
                    if (rx.Count < 4)
                        break;
                    byte cmd = rx[3];
                    if (cmd == 0x1A) // EXIT_UTILITY_MODE comes bare
                    {
                        rx.RemoveRange(0, 4);
                        Send(s, 0x9A, new byte[0]);
                        continue;
                    }
                    if (rx.Count < 5 || rx.Count < 7 + rx[4])
                        break;
                    int len = rx[4];
                    byte[] d = rx.GetRange(5, len).ToArray();
                    bool good = Crc(d) == ((rx[5 + len] << 8) | rx[6 + len]);
                    rx.RemoveRange(0, 7 + len);
                    byte[] reply;
                    lock (this)
                        reply = good ? Handle(cmd, d) : null;
                    if (reply != null)
                        Send(s, cmd == 0x3F ? 0x21 : cmd | 0x80, reply);
                }
            }
        }

        static void Send(Stream s, int code, byte[] payload)
        {
            ushort crc = Crc(payload);
            byte[] frame = new byte[payload.Length + 7];
            frame[0] = frame[1] = frame[2] = 0x40;
            frame[3] = (byte)code;
            frame[4] = (byte)payload.Length;
            payload.CopyTo(frame, 5);
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;
            lock (s)
            {
                s.Write(frame, 0, frame.Length);
                s.Flush();
            }
        }

        /// <summary>CRC-16/XMODEM (poly 0x1021, init 0).</summary>
        public static ushort Crc(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int j = 0; j < 8; j++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        static byte[] Sub(byte[] data, int offset, int count)
        {
            byte[] sub = new byte[count];
            Buffer.BlockCopy(data, offset, sub, 0, count);
            return sub;
        }

        /// <summary>SerialUnit.exe device-end [upload folder] [hwid as 8 hex digits]</summary>
        static void Main(string[] args)
        {
            string hex = args.Length > 2 ? args[2] : "1C241001";
            byte[] hwid = new byte[4];
            for (int i = 0; i < 4; i++)
                hwid[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            using (FileStream port = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                new Unit(hwid, args.Length > 1 ? args[1] : ".").Serve(port);
        }
    }
}
