using System;
using System.Text;

namespace DraveDor.Mx5Protocol
{
    /// <summary>
    /// Master of a K9J unit in utility mode: every request is 40 40 40 cmd len payload crc16
    /// with a K9BTCMD code, every reply 40 40 40 resp len payload crc16 with resp = cmd | 0x80
    /// (K9BTRESP; PING answers 0x21). Blocks go out under SET_*_BLOCK and come back under
    /// GET_*_BLOCK as the 50-byte block payload of Mx5SrlPacket.CreateBlock. Texts are UTF-8.
    /// </summary>
    public class K9JSrlMaster : Mx5SrlMaster
    {
        public K9JSrlMaster(Mx5Comm.Mx5Comm mx5Comm) : base(mx5Comm)
        {
        }

        protected override byte[] SYNC { get { return new byte[] { 0x40, 0x40, 0x40 }; } }
        protected override int HWIDLEN { get { return 4; } }

        protected byte[] Request(K9BTCMD cmd, byte[] data = null)
        {
            data = data ?? new byte[0];
            ushort crc = new crc16().calcCRC(data);
            byte[] frame = new byte[data.Length + 7];
            Buffer.BlockCopy(SYNC, 0, frame, 0, 3);
            frame[3] = (byte)cmd;
            frame[4] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, frame, 5, data.Length);
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;
            Transact(frame, cmd == K9BTCMD.PING ? (int)K9BTRESP.PING : (int)cmd | 0x80, out byte[] payload);
            return payload;
        }

        protected string Text(K9BTCMD cmd)
        {
            byte[] reply = Request(cmd);
            return reply == null ? "" : Encoding.UTF8.GetString(reply);
        }

        public override void getCurrentSettings()
        {
            blocks = new byte[4][];
            for (int i = 0; i < 4; i++)
                blocks[i] = Block(Request(K9BTCMD.GET_GEN_BLOCK + i));
        }

        /// <summary>
        /// The 4-byte hardware ID as 8 ASCII hex characters.
        /// </summary>
        public override byte[] getHWID()
        {
            byte[] hwid = Request(K9BTCMD.GET_HWID);
            return hwid == null ? null : Encoding.ASCII.GetBytes(BitConverter.ToString(hwid).Replace("-", ""));
        }

        public override void WriteBlock(byte[] block)
        {
            Request(K9BTCMD.SET_HWID + block[2], Sub(block, 4, 50));
        }

        public override void resetFactoryDef()
        {
            Request(K9BTCMD.RESET_FACT_DEF);
        }

        public override void reboot()
        {
            Request(K9BTCMD.REBOOT);
        }

        /// <summary>
        /// PING answers 1 while the main application runs, 0 in the bootloader.
        /// </summary>
        public bool ISBOOTLOAD
        {
            get
            {
                byte[] ping = Request(K9BTCMD.PING);
                return ping != null && ping[0] == 0;
            }
        }

        public void UtilityLed(bool blink)
        {
            Request(blink ? K9BTCMD.UTILITY_LED_BLINK : K9BTCMD.UTILITY_LED_SOLID);
        }

        public string getMainVersion()
        {
            return Text(K9BTCMD.GET_MAIN_VERS);
        }

        public string getBootVersion()
        {
            return Text(K9BTCMD.GET_BL_VERS);
        }

        public string getBTInfo()
        {
            return Text(K9BTCMD.GET_BLUETOOTH_INFO);
        }

        public string getWifiInfo()
        {
            return Text(K9BTCMD.GET_WIFI_INFO);
        }

        public void EnterTestMode()
        {
            Request(K9BTCMD.ENTER_TEST_MODE);
        }

        public void ExitTestMode()
        {
            Request(K9BTCMD.EXIT_TEST_MODE);
        }

        public void WifiOn()
        {
            Request(K9BTCMD.WIFI_ON);
        }

        public void WifiOff()
        {
            Request(K9BTCMD.WIFI_OFF);
        }

        public void addWifiNetwork(string config)
        {
            Request(K9BTCMD.ADD_NETWORK, Encoding.UTF8.GetBytes(config));
        }

        public void clearWifiNetwork()
        {
            Request(K9BTCMD.DELETE_NETWORKS);
        }

        public void enterPairingMode()
        {
            Request(K9BTCMD.ENTER_PAIRING_MODE);
        }

        public bool ChangeBTName(string name)
        {
            return Request(K9BTCMD.CHANGE_BT_NAME, Encoding.UTF8.GetBytes(name)) != null;
        }

        public void startBootload()
        {
            Request(K9BTCMD.START_BOOTLOAD);
        }

        /// <summary>
        /// "user;password" of the unit's upload login, or "".
        /// </summary>
        public string initializeUpgrade()
        {
            return Text(K9BTCMD.INIT_UPGRADE);
        }

        public void UpgradeDevice(byte[] iv)
        {
            Request(K9BTCMD.DECRYPT_MAIN, iv);
        }

        /// <summary>
        /// Polls PING until the unit runs its main application again, for at most ms.
        /// </summary>
        public bool CheckUpgradeFinished(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                byte[] ping = Request(K9BTCMD.PING);
                if (ping != null && ping[0] == 1)
                    return true;
                System.Threading.Thread.Sleep(500);
            } while (DateTime.Now < end);
            return false;
        }

        /// <summary>
        /// GET_BATTERY_LEVEL answers percent, then the voltage in mV (big endian).
        /// </summary>
        protected byte[] Battery()
        {
            return Request(K9BTCMD.GET_BATTERY_LEVEL);
        }

        public string getBatteryPercentage()
        {
            byte[] level = Battery();
            return level == null ? "" : level[0] + "%";
        }
    }
}
