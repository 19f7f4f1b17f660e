/*
 * Finds the USB HID reader whose RegId ends in "\" plus SN and binds a serial Mx5Comm to the COM
 * port named in brackets in its first port name. It then sends K9J requests through the inherited
 * Request framing. CONNECTED only reflects whether a bound Mx5Comm is held, and disconnect just
 * drops that reference. The Bluetooth name and paired device are cut from the GET_BLUETOOTH_INFO
 * text, and the battery calls read one GET_BATTERY_LEVEL reply: percent, then millivolts high byte
 * first.
 */
using System;
using System.Collections.Generic;
using Mx5Cpp;

namespace DraveDor.Mx5Protocol
{
    /// <summary>
    /// K9J commands to the Bluetooth part of a reader attached over USB HID, sent through the
    /// first virtual COM port of the device whose serial number is SN (the end of its RegId).
    /// </summary>
    public class K9JHIDMaster : K9JSrlMaster
    {
        const K9BTCMD SET_CALIBRATION_HIGH = (K9BTCMD)0x2C;
        const K9BTCMD SET_CALIBRATION_LOW = (K9BTCMD)0x2D;

        public K9JHIDMaster() : base(null)
        {
        }

        public string SN { get; set; }
        public bool CONNECTED { get { return mx5Comm != null; } }

        public bool connect()
        {
            foreach (Mx5UsbDevice device in DraveDorApi.GetDevices() ?? new List<Mx5UsbDevice>())
            {
                string port = device.GetComPortName(0);
                // The port name must contain "(", and the text between the first "(" and the first
                // ")" is bound, so "Serial (COM5)" binds "COM5"; when Bind fails the field goes
                // back to null, so CONNECTED stays false and the next device is tried.
                if (device.RegId.EndsWith("\\" + SN, StringComparison.OrdinalIgnoreCase) && port.Contains("("))
                {
                    mx5Comm = new Mx5Comm.Mx5Comm(Mx5Comm.Mx5CommDevice.MX5COMMDEVICE_SERIAL);
                    if (mx5Comm.Bind(port.Substring(port.IndexOf('(') + 1, port.IndexOf(')') - port.IndexOf('(') - 1)))
                        return true;
                    mx5Comm = null;
                }
            }
            return false;
        }

        public void disconnect()
        {
            mx5Comm = null;
        }

        /// <summary>
        /// From the GET_BLUETOOTH_INFO text "myBTName=name*pairedDevice=mac".
        /// </summary>
        public string getBTName()
        {
            return Field(getBTInfo(), "myBTName=");
        }

        public string getMACAddress()
        {
            return Field(getBTInfo(), "pairedDevice=");
        }

        /// <summary>
        /// Returns the text after key up to the next '*' or the end, or "" when key is absent, e.g.
        /// "myBTName=K9*pairedDevice=x" with "myBTName=" gives "K9".
        /// </summary>
        static string Field(string info, string key)
        {
            int start = info.IndexOf(key);
            if (start < 0)
                return "";
            start += key.Length;
            int end = info.IndexOf('*', start);
            return end < 0 ? info.Substring(start) : info.Substring(start, end - start);
        }

        public bool setBTName(string name)
        {
            return ChangeBTName(name);
        }

        /// <summary>
        /// Hides the base method that returns "NN%"; a missing reply gives 0 here, and
        /// getBatteryPercentageStr still reaches the string form.
        /// </summary>
        public new int getBatteryPercentage()
        {
            byte[] level = Battery();
            return level == null ? 0 : level[0];
        }

        public string getBatteryPercentageStr()
        {
            return base.getBatteryPercentage();
        }

        public int getVoltage()
        {
            byte[] level = Battery();
            // Bytes 1 and 2 are the millivolts high byte first, e.g. 0x0F 0xA0 gives 4000.
            return level == null ? 0 : (level[1] << 8) | level[2];
        }

        public void changeHWID(byte[] hwid)
        {
            Request(K9BTCMD.SET_HWID, hwid);
        }

        public void setCalibrationHigh(int mV)
        {
            // Only the low 16 bits of mV are sent, high byte first, e.g. 4200 goes out as 0x10
            // 0x68.
            Request(SET_CALIBRATION_HIGH, new byte[] { (byte)(mV >> 8), (byte)mV });
        }

        public void setCalibrationLow(int mV)
        {
            Request(SET_CALIBRATION_LOW, new byte[] { (byte)(mV >> 8), (byte)mV });
        }
    }
}
