// Stand-in for the RF IDeas pcProx SDK (pcProxAPI.dll and its .NET wrapper RFIDeas_pcProxAPI.pcProxDLLAPI).
// Only the calls GarneRix makes. Readers attached here hold two configurations each (card type,
// priority, beep flag) and the ID of the card last presented; values set are read back.
// The readers plugged in are listed in pcProxReaders.txt beside the program, one a line:
// "part-number [card-id-hex bits]"; the card fields are re-read at each poll.
using System;
using System.Collections.Generic;
using System.IO;

namespace RFIDeas_pcProxAPI
{
    internal class pcProxReader
    {
        public string PartNumber;
        public ushort[] CardType = new ushort[2];
        public ushort[] Priority = new ushort[2];
        public short[] BeepID = new short[2];
        public byte[] ActiveID = new byte[8];
        public int ActiveIDBits;
    }

    public static class pcProxDLLAPI
    {
        public const string FILE = "pcProxReaders.txt";
        // Readers plugged in: those of FILE (none when it is absent); each keeps its configurations while listed.
        static List<pcProxReader> Plugged = new List<pcProxReader>();
        static List<pcProxReader> connected = new List<pcProxReader>();
        static short devTypeSrch = -1;
        static short actDev;
        static byte actConfig;

        static pcProxReader Dev { get { return actDev < connected.Count ? connected[actDev] : null; } }

        // The readers here are USB readers: usbConnect finds them when the search is for USB (0) or all types (-1).
        public static void SetDevTypeSrch(short type)
        {
            devTypeSrch = type;
        }

        static void Load()
        {
            string[] lines = File.Exists(FILE) ? Array.FindAll(File.ReadAllLines(FILE), l => l.Trim().Length > 0) : new string[0];
            while (Plugged.Count > lines.Length) Plugged.RemoveAt(Plugged.Count - 1);
            for (int i = 0; i < lines.Length; i++)
            {
                if (i == Plugged.Count) Plugged.Add(new pcProxReader());
                string[] f = lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                Plugged[i].PartNumber = f[0];
                Plugged[i].ActiveID = new byte[8];
                Plugged[i].ActiveIDBits = f.Length > 2 ? int.Parse(f[2]) : 0;
                for (int b = 0; f.Length > 2 && b < 8 && 2 * b + 2 <= f[1].Length; b++)
                    Plugged[i].ActiveID[b] = Convert.ToByte(f[1].Substring(2 * b, 2), 16);
            }
        }

        public static short usbConnect()
        {
            Load();
            connected = devTypeSrch == 0 || devTypeSrch == -1 ? new List<pcProxReader>(Plugged) : new List<pcProxReader>();
            actDev = 0;
            return (short)(connected.Count > 0 ? 1 : 0);
        }

        public static void USBDisconnect()
        {
            connected = new List<pcProxReader>();
        }

        public static short GetDevCnt()
        {
            return (short)connected.Count;
        }

        public static short SetActDev(short dev)
        {
            actDev = dev;
            return (short)(Dev != null ? 1 : 0);
        }
        public static void SetActConfig(byte config)
        {
            actConfig = config;
        }

        public static short BeepNow(byte count, short longBeep)
        {
            return (short)(Dev != null ? 1 : 0);
        }

        public static string getPartNumberString()
        {
            return Dev != null ? Dev.PartNumber : "";
        }

        public static int GetCardType()
        {
            return Dev != null ? Dev.CardType[actConfig] : 0;
        }

        public static int GetCardPriority()
        {
            return Dev != null ? Dev.Priority[actConfig] : 0;
        }

        public static short ReadCfg()
        {
            return (short)(Dev != null ? 1 : 0);
        }

        public static short getCfgFlags2_bBeepID()
        {
            return Dev != null ? Dev.BeepID[actConfig] : (short)0;
        }

        public static short SetCardTypePriority(ushort cardType, ushort priority)
        {
            if (Dev == null) return 0;
            Dev.CardType[actConfig] = cardType;
            Dev.Priority[actConfig] = priority;
            return 1;
        }

        public static void setCfgFlags2_bBeepID(short beep)
        {
            if (Dev != null) Dev.BeepID[actConfig] = beep;
        }

        public static ushort WriteCfg()
        {
            return (ushort)(Dev != null ? 1 : 0);
        }

        public static int getActiveID(short maxBytes)
        {
            Load();
            return Dev != null ? Dev.ActiveIDBits : 0;
        }
        public static byte getActiveID_byte(short index)
        {
            return Dev != null && index < Dev.ActiveID.Length ? Dev.ActiveID[index] : (byte)0;
        }
    }
}
